namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the brightness sensor into a variable.
    /// </summary>
    public class LBView_Brightness : LBViewAnalogReadBase
    {
        public LBView_Brightness()
            : base(LogicBoxType.M_BRIGHTNESS, "LB_Bright_Module", "Brightness")
        {
        }
    }
}
