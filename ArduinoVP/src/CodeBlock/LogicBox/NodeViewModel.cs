/*
 * Holds one canvas node's state for binding. Position, name, brushes and selection each raise
 * PropertyChanged under their own name; CodeBlockView binds X, Y and the brushes and watches
 * IsSelected. A connector added to either collection is adopted: it gets this node as its parent
 * and the type Input or Output, which sets the side it belongs to. AttachedConnections gathers the
 * connections of all connectors on request.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.Utils;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// A node on the canvas: where it stands, its title and colours, its connectors, and the
    /// logic box view it shows.
    /// </summary>
    public class NodeViewModel : AbstractModelBase
    {
        public NodeViewModel()
        {
            // Only added items are handled, so a removed connector keeps its ParentNode and Type.
            InputConnectors.CollectionChanged += (s, e) => Adopt(e, ConnectorType.Input);
            OutputConnectors.CollectionChanged += (s, e) => Adopt(e, ConnectorType.Output);
        }

        private void Adopt(NotifyCollectionChangedEventArgs e, ConnectorType type)
        {
            if (e.NewItems != null)
            {
                foreach (ConnectorViewModel connector in e.NewItems)
                {
                    connector.ParentNode = this;
                    connector.Type = type;
                }
            }
        }

        private double mX;
        private double mY;
        private string mName;
        private Brush mFill;
        private Brush mBorder;
        private bool mIsSelected;

        public double X
        {
            get { return mX; }
            // Setters raise the change event even when the new value equals the old one.
            set { mX = value; OnPropertyChanged("X"); }
        }

        public double Y
        {
            get { return mY; }
            set { mY = value; OnPropertyChanged("Y"); }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; OnPropertyChanged("Name"); }
        }

        public Brush NodeFillBrush
        {
            get { return mFill; }
            set { mFill = value; OnPropertyChanged("NodeFillBrush"); }
        }

        public Brush NodeBorderBrush
        {
            get { return mBorder; }
            set { mBorder = value; OnPropertyChanged("NodeBorderBrush"); }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set { mIsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// Not a notifying property: CodeBlockView reads it once, when it builds the node's
        /// element.
        /// </summary>
        public LBViewBase LogicBoxView { get; set; }

        public ImpObservableCollection<ConnectorViewModel> InputConnectors { get; } = new ImpObservableCollection<ConnectorViewModel>();
        public ImpObservableCollection<ConnectorViewModel> OutputConnectors { get; } = new ImpObservableCollection<ConnectorViewModel>();

        /// <summary>
        /// Every connection of every connector of the node.
        /// </summary>
        public ICollection<ConnectionViewModel> AttachedConnections
        {
            get
            {
                // A new list is built on each read, inputs first; a connection that runs between
                // two connectors of this same node appears twice.
                List<ConnectionViewModel> connections = new List<ConnectionViewModel>();
                foreach (ConnectorViewModel connector in InputConnectors)
                {
                    connections.AddRange(connector.AttachedConnections);
                }
                foreach (ConnectorViewModel connector in OutputConnectors)
                {
                    connections.AddRange(connector.AttachedConnections);
                }
                return connections;
            }
        }

        public bool IsStartProgramNode()
        {
            // A node without a logic box view is never the start node.
            return LogicBoxView != null && LogicBoxView.getLogicBoxType() == LogicBoxType.L_PROGRAM_START;
        }
    }
}
