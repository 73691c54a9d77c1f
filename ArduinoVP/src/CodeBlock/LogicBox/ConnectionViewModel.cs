/*
 * Holds a connection's two end connectors and the two points between which its line is drawn.
 * Setting either end goes through Attach. Attach moves this connection from the old connector's
 * AttachedConnections to the new one's, then refreshes both hotspots. A connector whose Hotspot
 * changes calls UpdateHotspots on each attached connection, so the line follows a moved node.
 */
using System.Windows;
using ArduinoVP.Utils;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// A line from an output connector to an input connector. While it is being drawn one end
    /// has no connector and follows the mouse through its hotspot. Its ConnData keeps the two
    /// connectors' UUIDs.
    /// </summary>
    public class ConnectionViewModel : AbstractModelBase
    {
        public ConnectionDataObj ConnData { get; set; }

        private ConnectorViewModel mSource;
        private ConnectorViewModel mDest;
        private Point mSourceHotspot;
        private Point mDestHotspot;

        public ConnectorViewModel SourceConnector
        {
            get { return mSource; }
            set
            {
                Attach(ref mSource, value);
                // Clearing an end, as CodeBlockViewModel does on removal, leaves the stored UUID
                // unchanged.
                if (value != null && ConnData != null)
                {
                    ConnData.SrcUUID = value.UUID;
                }
            }
        }

        public ConnectorViewModel DestConnector
        {
            get { return mDest; }
            set
            {
                Attach(ref mDest, value);
                if (value != null && ConnData != null)
                {
                    ConnData.DestUUID = value.UUID;
                }
            }
        }

        private void Attach(ref ConnectorViewModel end, ConnectorViewModel connector)
        {
            // Taking the connection off the old connector first keeps that connector from listing
            // a line that no longer ends at it.
            if (end != null)
            {
                end.AttachedConnections.Remove(this);
            }
            end = connector;
            if (connector != null)
            {
                connector.AttachedConnections.Add(this);
            }
            UpdateHotspots();
        }

        internal void UpdateHotspots()
        {
            // An end without a connector keeps its current hotspot, so the point set while
            // dragging is not overwritten.
            if (mSource != null)
            {
                SourceConnectorHotspot = mSource.Hotspot;
            }
            if (mDest != null)
            {
                DestConnectorHotspot = mDest.Hotspot;
            }
        }

        public Point SourceConnectorHotspot
        {
            get { return mSourceHotspot; }
            // PropertyChanged is raised on every set, even when the point is unchanged.
            set
            {
                mSourceHotspot = value;
                OnPropertyChanged("SourceConnectorHotspot");
            }
        }

        public Point DestConnectorHotspot
        {
            get { return mDestHotspot; }
            set
            {
                mDestHotspot = value;
                OnPropertyChanged("DestConnectorHotspot");
            }
        }
    }
}
