/*
 * Holds the editor canvas state: the current code block's nodes and connections, and zoom, scroll
 * and viewport values that raise change notifications. A link is drawn in steps:
 * ConnectionDragStarted creates a temporary connection, ConnectionDragging moves its loose end,
 * QueryConnnectionFeedback checks each hovered connector, and ConnectionDragCompleted either
 * discards the connection or finalises it. Every node or connection added to or removed from
 * CodeBlock is mirrored in the LogicBoxManager when one is assigned. Connections that the manager
 * removes itself come back through its RemoveConnectionEvent and are dropped from the canvas. When
 * a link is finalised, the destination logic box is asked to trigger the source's task id.
 */
namespace ArduinoVP
{
    using ArduinoVP.CodeBlock.LogicBox;
    using ArduinoVP.CodeBlock.Model;
    using ArduinoVP.Events;
    using ArduinoVP.Properties;
    using ArduinoVP.Utils;
    using System;
    using System.Diagnostics;
    using System.Windows;

    public class MainWindowViewModel : AbstractModelBase
    {
        /// <summary>
        /// Backing field for CodeBlock; writing it directly skips the change notification.
        /// </summary>
        public CodeBlockViewModel codeBlock;
        /// <summary>
        /// May stay null; every use below checks for null first, so the view model also works
        /// without a manager.
        /// </summary>
        private LogicBoxManager mLBManager;

        public LogicBoxManager LBManager
        {
            get
            {
                return this.mLBManager;
            }
            set
            {
                this.mLBManager = value;
                // Subscribing lets connections the manager removes be taken off the canvas as
                // well.
                if (this.mLBManager != null)
                {
                    this.mLBManager.RemoveConnectionEvent += new EventHandler<ArduinoVP.Events.ObjectEventArgs>(this.GDataObj_RemoveConnectionEvent);
                }
            }
        }

        public MainWindowViewModel()
        {
            this.InitNewCodeBlock();
        }

        private void GDataObj_RemoveConnectionEvent(object sender, ObjectEventArgs e)
        {
            // The event payload must be a ConnectionViewModel; any other type makes this cast
            // throw InvalidCastException.
            this.DeleteConnection((ConnectionViewModel) e.Obj);
        }

        public void InitNewCodeBlock()
        {
            this.CodeBlock = new CodeBlockViewModel();
        }

        // Properties
        public CodeBlockViewModel CodeBlock
        {
            get
            {
                return this.codeBlock;
            }
            set
            {
                this.codeBlock = value;
                this.OnPropertyChanged("CodeBlock");
            }
        }

        /// <summary>
        /// A scale of 1 means no zoom, and the offsets start at 0, the canvas origin.
        /// </summary>
        private double contentScale = 1;
        public double ContentScale
        {
            get { return contentScale; }
            set { contentScale = value; OnPropertyChanged("ContentScale"); }
        }

        private double contentOffsetX;
        public double ContentOffsetX
        {
            get { return contentOffsetX; }
            set { contentOffsetX = value; OnPropertyChanged("ContentOffsetX"); }
        }

        private double contentOffsetY;
        public double ContentOffsetY
        {
            get { return contentOffsetY; }
            set { contentOffsetY = value; OnPropertyChanged("ContentOffsetY"); }
        }

        /// <summary>
        /// The initial canvas size comes from application settings, not from the loaded content.
        /// </summary>
        private double contentWidth = Settings.Default.ContentWidth;
        public double ContentWidth
        {
            get { return contentWidth; }
            set { contentWidth = value; OnPropertyChanged("ContentWidth"); }
        }

        private double contentHeight = Settings.Default.ContentHeight;
        public double ContentHeight
        {
            get { return contentHeight; }
            set { contentHeight = value; OnPropertyChanged("ContentHeight"); }
        }

        /// <summary>
        /// These stay 0 until the view reports its visible area.
        /// </summary>
        private double contentViewportWidth;
        public double ContentViewportWidth
        {
            get { return contentViewportWidth; }
            set { contentViewportWidth = value; OnPropertyChanged("ContentViewportWidth"); }
        }

        private double contentViewportHeight;
        public double ContentViewportHeight
        {
            get { return contentViewportHeight; }
            set { contentViewportHeight = value; OnPropertyChanged("ContentViewportHeight"); }
        }

        // ConnectionDragStarted
        public ConnectionViewModel ConnectionDragStarted(ConnectorViewModel draggedOutConnector, Point curDragPoint)
        {
            // An input that already carries a link can't start a drag, and the caller gets null.
            // Outputs may start any number of links.
            if (draggedOutConnector.IsConnected && draggedOutConnector.Type == ConnectorType.Input)
            {
                return null;
            }
            ConnectionViewModel newConnection = new ConnectionViewModel();
            // The data object is registered with the manager before the drag, so every removal
            // path below has a matching entry to remove.
            newConnection.ConnData = new ConnectionDataObj();
            if (this.mLBManager != null)
            {
                this.mLBManager.AddConnectionData(newConnection.ConnData);
            }

            // The dragged connector fixes one end, and the other end follows the mouse as a
            // hotspot. For example, dragging out of an output sets SourceConnector and leaves
            // DestConnector null.
            if (draggedOutConnector.Type == ConnectorType.Output)
            {
                newConnection.SourceConnector = draggedOutConnector;
                newConnection.DestConnectorHotspot = curDragPoint;
            }
            else
            {
                newConnection.DestConnector = draggedOutConnector;
                newConnection.SourceConnectorHotspot = curDragPoint;
            }
            // Adding the connection now makes it draw during the drag; ConnectionDragCompleted
            // must remove it if the drop is rejected.
            this.CodeBlock.Connections.Add(newConnection);
            return newConnection;
        }

        // ConnectionDragging
        public void QueryConnnectionFeedback(ConnectorViewModel draggedOutConnector, ConnectorViewModel draggedOverConnector, out object feedbackIndicator, out bool connectionOk)
        {
            // Can't connect to self!
            if (draggedOutConnector == draggedOverConnector)
            {
                feedbackIndicator = new ConnectionBadIndicator();
                connectionOk = false;
            }
            else
            {
                ConnectorViewModel source = draggedOutConnector;
                ConnectorViewModel dest = draggedOverConnector;

                // The dragged-out connector is always passed first, even when it is an input; the
                // only order-dependent rule in IsConnectionValidate is the IsConnected check on
                // the second argument.
                connectionOk = this.IsConnectionValidate(source, dest);
                if (connectionOk)
                {
                    feedbackIndicator = new ConnectionOkIndicator();
                }
                else
                {
                    feedbackIndicator = new ConnectionBadIndicator();
                }
            }
        }

        private bool IsConnectionValidate(ConnectorViewModel sourceConnector, ConnectorViewModel destConnector)
        {
            // Task ids only block a link when both are non-zero and differ. For example, ids 3 and
            // 5 are rejected, while 3 and 0 or 3 and 3 go on to the checks below.
            if (sourceConnector.SpotData != null && destConnector.SpotData != null)
            {
                int idSource = sourceConnector.SpotData.TaskID;
                int idDest = destConnector.SpotData.TaskID;
                if (idSource != 0 && idDest != 0 && idSource != idDest)
                {
                    return false;
                }
            }

            // A link needs two different nodes, one input and one output, and a hovered connector
            // without a link. Output-to-output or input-to-input drops always fail here.
            return sourceConnector.ParentNode != destConnector.ParentNode && sourceConnector.Type != destConnector.Type && !destConnector.IsConnected;
        }

        // Dragging
        public void ConnectionDragging(Point curDragPoint, ConnectionViewModel connection)
        {
            // Whichever end has no connector is the loose end that follows the mouse.
            if (connection.DestConnector == null)
            {
                connection.DestConnectorHotspot = curDragPoint;
            }
            else
            {
                connection.SourceConnectorHotspot = curDragPoint;
            }
        }

        // ConnectionDragCompleted
        public void ConnectionDragCompleted(ConnectionViewModel newConnection, ConnectorViewModel connectorDraggedOut, ConnectorViewModel connectorDraggedOver)
        {
            // A drop onto empty space discards both the canvas connection and its manager data.
            if (connectorDraggedOver == null)
            {
                // Remove the new connection.
                this.CodeBlock.Connections.Remove(newConnection);
                if (this.mLBManager != null)
                {
                    this.mLBManager.RemoveConnectionData(newConnection.ConnData);
                }
            }
            else
            {
                if (!this.IsConnectionValidate(connectorDraggedOut, connectorDraggedOver))
                {
                    // Remove the new connection.
                    this.CodeBlock.Connections.Remove(newConnection);
                    if (this.mLBManager != null)
                    {
                        this.mLBManager.RemoveConnectionData(newConnection.ConnData);
                    }
                }
                else
                {
                    // Only allow one connection to each input.
                    ConnectionViewModel existingConnection = this.FindConnection(connectorDraggedOut, connectorDraggedOver);
                    if (existingConnection != null)
                    {
                        this.CodeBlock.Connections.Remove(existingConnection);
                        if (this.mLBManager != null)
                        {
                            this.mLBManager.RemoveConnectionData(existingConnection.ConnData);
                        }
                    }

                    // Finalise the connection by attaching it to the connector that the user dragged over.
                    if (newConnection.DestConnector == null)
                    {
                        newConnection.DestConnector = connectorDraggedOver;
                    }
                    else
                    {
                        newConnection.SourceConnector = connectorDraggedOver;
                    }

                    // Call back to trigger the dest task
                    if (newConnection.SourceConnector.SpotData != null && newConnection.SourceConnector.SpotData.TaskID != 0 && this.mLBManager != null)
                    {
                        LogicBoxData destData = this.mLBManager.GetLogicBox_Do(newConnection.ConnData.DestUUID);
                        if (destData != null)
                        {
                            destData.TriggerTaskID(newConnection.SourceConnector.SpotData.TaskID);
                        }
                    }
                }
            }
        }

        public ConnectionViewModel FindConnection(ConnectorViewModel connector1, ConnectorViewModel connector2)
        {
            // Callers must pass one input and one output. If the types are equal, the assert
            // reports, and when execution goes on the lines below treat connector1 as the output
            // if it is one, or else connector2.
            Trace.Assert(connector1.Type != connector2.Type);
            ConnectorViewModel output = (connector1.Type == ConnectorType.Output) ? connector1 : connector2;
            ConnectorViewModel input = (connector1.Type == ConnectorType.Output) ? connector2 : connector1;

            // The search starts from the output, since an output may carry several links. It
            // returns the first one whose destination is the input, or null.
            foreach (ConnectionViewModel connection in output.AttachedConnections)
            {
                if (connection.DestConnector == input)
                {
                    return connection;
                }
            }

            return null;
        }

        public void DeleteSelectedNodes()
        {
            // ToArray takes a snapshot because DeleteNode removes from Nodes during the loop. The
            // start program node is never deleted, even when selected.
            foreach (NodeViewModel node in this.CodeBlock.Nodes.ToArray())
            {
                if (node.IsSelected && !node.IsStartProgramNode())
                {
                    this.DeleteNode(node);
                }
            }
        }

        public void DeleteNode(NodeViewModel node)
        {
            // Remove all connections that are attached to the selected node.
            if (this.mLBManager != null)
            {
                // The node's links are removed from the manager and the canvas before the node
                // itself, so no connection is left pointing at a removed node.
                this.mLBManager.RemoveRangeConnectionData(node.AttachedConnections);
            }
            this.CodeBlock.Connections.RemoveRange(node.AttachedConnections);

            // Remove the node itself.
            if (this.mLBManager != null && node.LogicBoxView != null)
            {
                // Both the box view and the data object linked to it are unregistered from the
                // manager.
                this.mLBManager.RemoveLogicBoxView(node.LogicBoxView);
                this.mLBManager.RemoveLogicBoxData(node.LogicBoxView.LinkLogicBox);
            }
            this.CodeBlock.Nodes.Remove(node);
        }

        public NodeViewModel CreateNode(Point nodeLocation, LBViewBase logicView)
        {
            NodeViewModel node = new NodeViewModel();
            node.X = nodeLocation.X;
            node.Y = nodeLocation.Y;
            // The node and view are linked both ways, so each can reach the other. A null view
            // gives a bare node with no logic box.
            if (logicView != null)
            {
                logicView.LinkNodeViewModel = node;
                node.LogicBoxView = logicView;
            }
            this.CodeBlock.Nodes.Add(node);
            return node;
        }

        public void DeleteConnection(ConnectionViewModel connection)
        {
            // Also runs from the manager's RemoveConnectionEvent, so this method serves both
            // removals started by the user and removals started by the manager.
            this.CodeBlock.Connections.Remove(connection);

            if (this.mLBManager != null)
            {
                this.mLBManager.RemoveConnectionData(connection.ConnData);
            }
        }
    }
}
