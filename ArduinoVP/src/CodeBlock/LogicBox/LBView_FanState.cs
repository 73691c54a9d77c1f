namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the pin that the fan box drives into a variable.
    /// </summary>
    public class LBView_FanState : LBViewReadBase
    {
        public LBView_FanState()
            : base(LogicBoxType.M_FAN_STATE, "LB_Fan_State", "FanState", 0, Properties.Settings.Default.PinFan)
        {
        }
    }
}
