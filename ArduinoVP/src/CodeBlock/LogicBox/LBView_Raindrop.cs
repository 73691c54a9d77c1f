namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the raindrop sensor into a variable.
    /// </summary>
    public class LBView_Raindrop : LBViewAnalogReadBase
    {
        public LBView_Raindrop()
            : base(LogicBoxType.M_RAINDROP, "LB_Raindrop_Module", "Raindrop")
        {
        }
    }
}
