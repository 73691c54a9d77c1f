using System.Windows.Documents;

namespace ArduinoVP.Utils
{
    /// <summary>
    /// Specifies how an Adorner is placed relative to a child element
    /// </summary>
    public enum AdornerPlacement
    {
        /// <summary>
        /// Mouse places the adorner relative to the mouse rather than the element.
        /// </summary>
        Inside = 0,
        Outside = 1,
        Mouse = 2
    }
}

namespace ArduinoVP
{
    public delegate void AdornerEventHandler(object sender, AdornerEventArgs e);
}
