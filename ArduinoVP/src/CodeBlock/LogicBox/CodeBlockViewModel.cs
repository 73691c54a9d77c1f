using System.Collections.Specialized;
using ArduinoVP.Utils;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// What the canvas shows: the nodes and the connections between their connectors. A
    /// connection taken off the canvas lets go of its connectors.
    /// </summary>
    public class CodeBlockViewModel
    {
        public CodeBlockViewModel()
        {
            Connections.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (ConnectionViewModel connection in e.OldItems)
                    {
                        connection.SourceConnector = null;
                        connection.DestConnector = null;
                    }
                }
            };
        }

        public ImpObservableCollection<NodeViewModel> Nodes { get; } = new ImpObservableCollection<NodeViewModel>();
        public ImpObservableCollection<ConnectionViewModel> Connections { get; } = new ImpObservableCollection<ConnectionViewModel>();
    }
}
