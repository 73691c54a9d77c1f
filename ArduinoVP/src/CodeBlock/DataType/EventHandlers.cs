/*
 * Declares two small enums for code-block data, a value kind and a read/write access mode,
 * together with the delegate signatures for dragging connections, connector items and nodes and
 * for querying connection feedback. The three connector-item delegates are internal while the rest
 * are public, so only code in this assembly can use those.
 */
using System;
using ArduinoVP.Events;
using ArduinoVP;

namespace ArduinoVP.CodeBlock.DataType
{
    public enum DataTypeEnum { 
        /// <summary>
        /// All is zero, so a DataTypeEnum field left at its default means All rather than Integer
        /// or String.
        /// </summary>
        All = 0,
        Integer = 1, 
        String = 2
    }

    public enum VariableRWType
    {
        /// <summary>
        /// ReadAndWrite is zero, so a default-initialized VariableRWType means both reading and
        /// writing are allowed.
        /// </summary>
        ReadAndWrite = 0,
        Read = 1,
        Write = 2,
    }
}

namespace ArduinoVP.CodeBlock
{
    public delegate void ConnectionDraggingEventHandler(object sender, ConnectionDraggingEventArgs e);
    public delegate void ConnectionDragStartedEventHandler(object sender, ConnectionDragStartedEventArgs e);
    public delegate void ConnectionDragCompletedEventHandler(object sender, ConnectionDragCompletedEventArgs e);
    internal delegate void ConnectorItemDraggingEventHandler(object sender, ConnectorItemDraggingEventArgs e);
    internal delegate void ConnectorItemDragStartedEventHandler(object sender, ConnectorItemDragStartedEventArgs e);
    internal delegate void ConnectorItemDragCompletedEventHandler(object sender, ConnectorItemDragCompletedEventArgs e);
    public delegate void NodeDraggingEventHandler(object sender, NodeDraggingEventArgs e);
    public delegate void NodeDragStartedEventHandler(object sender, NodeDragStartedEventArgs e);
    public delegate void NodeDragCompletedEventHandler(object sender, NodeDragCompletedEventArgs e);
    public delegate void NodeDragEventHandler(object sender, NodeDragEventArgs e);
    public delegate void QueryConnectionFeedbackEventHandler(object sender, QueryConnectionFeedbackEventArgs e);

}
