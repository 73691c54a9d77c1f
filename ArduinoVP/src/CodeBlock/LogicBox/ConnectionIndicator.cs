using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// The ring shown at the connector under the mouse while a connection is drawn.
    /// </summary>
    public abstract class ConnectionIndicator : Border
    {
        protected ConnectionIndicator(Brush brush)
        {
            Width = Height = 16;
            CornerRadius = new CornerRadius(8);
            BorderBrush = brush;
            BorderThickness = new Thickness(3);
            IsHitTestVisible = false;
        }
    }

    /// <summary>
    /// The connection may end here.
    /// </summary>
    public class ConnectionOkIndicator : ConnectionIndicator
    {
        public ConnectionOkIndicator() : base(Brushes.LimeGreen)
        {
        }
    }

    /// <summary>
    /// The connection may not end here.
    /// </summary>
    public class ConnectionBadIndicator : ConnectionIndicator
    {
        public ConnectionBadIndicator() : base(Brushes.Red)
        {
        }
    }
}
