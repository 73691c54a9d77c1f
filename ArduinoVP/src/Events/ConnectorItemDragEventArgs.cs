using System;

namespace ArduinoVP.Events
{
    // The mouse on a connector of a node: pressed, moved, released.
    public class ConnectorItemDragStartedEventArgs : EventArgs
    {
    }

    public class ConnectorItemDraggingEventArgs : EventArgs
    {
    }

    public class ConnectorItemDragCompletedEventArgs : EventArgs
    {
    }
}
