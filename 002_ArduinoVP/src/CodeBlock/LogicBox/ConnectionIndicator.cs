using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Shown at the connector under the mouse while a connection is drawn: it may end there.
    /// </summary>
    public class ConnectionOkIndicator : Border
    {
        public ConnectionOkIndicator()
        {
            Width = Height = 16;
            CornerRadius = new CornerRadius(8);
            BorderBrush = Brushes.LimeGreen;
            BorderThickness = new Thickness(3);
            IsHitTestVisible = false;
        }
    }

    /// <summary>
    /// Shown at the connector under the mouse while a connection is drawn: it may not end there.
    /// </summary>
    public class ConnectionBadIndicator : Border
    {
        public ConnectionBadIndicator()
        {
            Width = Height = 16;
            CornerRadius = new CornerRadius(8);
            BorderBrush = Brushes.Red;
            BorderThickness = new Thickness(3);
            IsHitTestVisible = false;
        }
    }
}
