/*
 * Links two items by their source and destination UUID strings.
 */
namespace ArduinoVP.CodeBlock.LogicBox
{
	public class ConnectionDataObj
	{
		public string SrcUUID
		{
			get;
			set;
		}
		public string DestUUID
		{
			get;
			set;
		}
	}
}
