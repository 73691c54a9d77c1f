using System.Windows;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.Utils;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// A connector of a node on the canvas: an input or output, its connections, and the point
    /// where a connection line meets it (Hotspot, set by the canvas).
    /// </summary>
    public class ConnectorViewModel : AbstractModelBase
    {
        public ConnectorViewModel(string name)
        {
            Name = name;
        }

        public string UUID { get; set; }
        public string Name { get; private set; }
        public ConnectorDataObj SpotData { get; set; }

        /// <summary>
        /// Set by the node that holds the connector in its input or output list.
        /// </summary>
        public ConnectorType Type { get; internal set; }
        public NodeViewModel ParentNode { get; internal set; }

        public ImpObservableCollection<ConnectionViewModel> AttachedConnections { get; } = new ImpObservableCollection<ConnectionViewModel>();

        public bool IsConnected
        {
            get { return AttachedConnections.Count > 0; }
        }

        private Point mHotspot;
        public Point Hotspot
        {
            get { return mHotspot; }
            set
            {
                mHotspot = value;
                foreach (ConnectionViewModel connection in AttachedConnections)
                {
                    connection.UpdateHotspots();
                }
                OnPropertyChanged("Hotspot");
            }
        }
    }
}
