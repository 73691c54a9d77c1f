namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the soil moisture sensor into a variable.
    /// </summary>
    public class LBView_SoilMoisture : LBViewAnalogReadBase
    {
        public LBView_SoilMoisture()
            : base(LogicBoxType.M_SOIL_MOISTURE, "LB_SoilMoisture_Module", "SoilMoisture")
        {
        }
    }
}
