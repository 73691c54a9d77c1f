namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the pin that the water pump box drives into a variable.
    /// </summary>
    public class LBView_WaterPumpState : LBViewReadBase
    {
        public LBView_WaterPumpState()
            : base(LogicBoxType.M_WATER_PUMP_STATE, "LB_Water_Pump_State", "WaterPumpState", 0, Properties.Settings.Default.PinWaterPump)
        {
        }
    }
}
