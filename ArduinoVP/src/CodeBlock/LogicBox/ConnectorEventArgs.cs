/*
 * Carries a connector and its direction, with an optional insert position.
 */
using System;
namespace ArduinoVP.CodeBlock.LogicBox
{
	public class ConnectorEventArgs : EventArgs
	{
		public ConnectorDataObj Connector
		{
			get;
			set;
		}
		public ConnectorDirection Direction
		{
			get;
			set;
		}
		public int InsertIndex
		{
			get;
			set;
		}
		public ConnectorEventArgs(ConnectorDataObj connObj, ConnectorDirection dir)
		{
			this.Connector = connObj;
			this.Direction = dir;
			// -1 marks that no insert position was given; the three-argument constructor
			// overwrites it.
			this.InsertIndex = -1;
		}
		public ConnectorEventArgs(ConnectorDataObj connObj, ConnectorDirection dir, int insertIx) : this(connObj, dir)
		{
			this.InsertIndex = insertIx;
		}
	}
}
