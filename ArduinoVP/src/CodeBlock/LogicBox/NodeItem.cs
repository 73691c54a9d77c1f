using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// The element that shows one node on the canvas: its logic box between its input connectors
    /// (left) and output connectors (right). DataContext is the NodeViewModel.
    /// </summary>
    public class NodeItem : Border
    {
        public NodeItem(NodeViewModel node)
        {
            DataContext = node;
        }

        public NodeViewModel Node
        {
            get { return (NodeViewModel)DataContext; }
        }
    }
}
