/*
 * A plain string key and value pair; Clone returns a new pair holding the same two strings.
 */
namespace ArduinoVP.CodeBlock.LogicBox
{
	public class KeyValueDataObj
	{
		public string KEY
		{
			get;
			set;
		}
		public string VALUE
		{
			get;
			set;
		}
		public KeyValueDataObj()
		{
		}
		public KeyValueDataObj(string key, string val)
		{
			this.KEY = key;
			this.VALUE = val;
		}
		public KeyValueDataObj Clone()
		{
			return new KeyValueDataObj(this.KEY, this.VALUE);
		}
	}
}
