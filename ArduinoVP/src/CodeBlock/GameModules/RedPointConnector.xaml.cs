/*
 * Red dot control, a twelve-pixel ellipse, that the wire game uses as a clickable connection
 * point.
 */
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.GameModules
{
	/// <summary>
	/// RedPointConnector.xaml 的交互邏輯
	/// </summary>
	public partial class RedPointConnector : UserControl
	{
		public RedPointConnector()
		{
			this.InitializeComponent();
		}
	}
}
