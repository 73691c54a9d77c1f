/*
 * Event arguments for the three stages of dragging nodes on the canvas: start, move and end. All
 * three keep the dragged node collection as the reference they were given. Only the moving stage
 * adds the horizontal and vertical change.
 */
using System;
using System.Collections.Generic;
using ArduinoVP.CodeBlock.LogicBox;

namespace ArduinoVP.Events
{
    /// <summary>
    /// Nodes being dragged on the canvas.
    /// </summary>
    public class NodeDragEventArgs : EventArgs
    {
        public NodeDragEventArgs(ICollection<NodeViewModel> nodes)
        {
            Nodes = nodes;
        }

        public ICollection<NodeViewModel> Nodes { get; private set; }
    }

    public class NodeDragStartedEventArgs : NodeDragEventArgs
    {
        public NodeDragStartedEventArgs(ICollection<NodeViewModel> nodes)
            : base(nodes)
        {
        }
    }

    public class NodeDraggingEventArgs : NodeDragEventArgs
    {
        public NodeDraggingEventArgs(ICollection<NodeViewModel> nodes, double horizontalChange, double verticalChange)
            : base(nodes)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
        }

        /// <summary>
        /// Horizontal movement for this step, exactly as the raiser of the event supplied it.
        /// </summary>
        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }
    }

    public class NodeDragCompletedEventArgs : NodeDragEventArgs
    {
        public NodeDragCompletedEventArgs(ICollection<NodeViewModel> nodes)
            : base(nodes)
        {
        }
    }
}
