namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the infrared distance sensor into a variable.
    /// </summary>
    public class LBView_IR_Distance : LBViewReadBase
    {
        public LBView_IR_Distance()
            : base(LogicBoxType.M_IR_DISTANCE, "MW_IR_Distance", "IR_Distance", ArduinoProtocol.DBG_PLAY_IR_DISTANCE)
        {
        }
    }
}
