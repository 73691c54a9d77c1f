namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the distance sensor's distance into a variable.
    /// </summary>
    public class LBView_DistanceSensor : LBViewReadBase
    {
        public LBView_DistanceSensor()
            : base(LogicBoxType.M_DISTANCE_SENSOR, "MW_DistanceSensor", "DistanceSensor", ArduinoProtocol.DBG_PLAY_DISTANCE)
        {
        }
    }
}
