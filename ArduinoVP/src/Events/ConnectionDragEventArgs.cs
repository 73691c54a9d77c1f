using System;
using System.Windows;
using ArduinoVP.CodeBlock.LogicBox;

namespace ArduinoVP.Events
{
    /// <summary>
    /// A connection being drawn out of a connector on the canvas.
    /// </summary>
    public class ConnectionDragEventArgs : EventArgs
    {
        public ConnectionDragEventArgs(ConnectorViewModel connectorDraggedOut, ConnectionViewModel connection)
        {
            ConnectorDraggedOut = connectorDraggedOut;
            Connection = connection;
        }

        public ConnectorViewModel ConnectorDraggedOut { get; private set; }

        /// <summary>
        /// Set by the handler of the drag start: the new connection that follows the mouse.
        /// </summary>
        public ConnectionViewModel Connection { get; set; }
    }

    public class ConnectionDragStartedEventArgs : ConnectionDragEventArgs
    {
        public ConnectionDragStartedEventArgs(ConnectorViewModel connectorDraggedOut)
            : base(connectorDraggedOut, null)
        {
        }
    }

    public class ConnectionDraggingEventArgs : ConnectionDragEventArgs
    {
        public ConnectionDraggingEventArgs(ConnectorViewModel connectorDraggedOut, ConnectionViewModel connection)
            : base(connectorDraggedOut, connection)
        {
        }

        /// <summary>
        /// Where the loose end of the connection is, on the canvas.
        /// </summary>
        public Point DragPoint { get; set; }
    }

    public class ConnectionDragCompletedEventArgs : ConnectionDragEventArgs
    {
        public ConnectionDragCompletedEventArgs(ConnectorViewModel connectorDraggedOut, ConnectionViewModel connection, ConnectorViewModel connectorDraggedOver)
            : base(connectorDraggedOut, connection)
        {
            ConnectorDraggedOver = connectorDraggedOver;
        }

        /// <summary>
        /// The connector the mouse was released over, or null.
        /// </summary>
        public ConnectorViewModel ConnectorDraggedOver { get; private set; }
    }

    /// <summary>
    /// Asks whether the dragged connection may end on the connector under the mouse.
    /// </summary>
    public class QueryConnectionFeedbackEventArgs : ConnectionDragEventArgs
    {
        public QueryConnectionFeedbackEventArgs(ConnectorViewModel connectorDraggedOut, ConnectionViewModel connection, ConnectorViewModel draggedOverConnector)
            : base(connectorDraggedOut, connection)
        {
            DraggedOverConnector = draggedOverConnector;
        }

        public ConnectorViewModel DraggedOverConnector { get; private set; }

        public object FeedbackIndicator { get; set; }

        public bool ConnectionOk { get; set; }
    }
}
