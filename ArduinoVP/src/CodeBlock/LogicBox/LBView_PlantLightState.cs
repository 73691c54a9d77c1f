namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the pin that the plant light box drives into a variable.
    /// </summary>
    public class LBView_PlantLightState : LBViewReadBase
    {
        public LBView_PlantLightState()
            : base(LogicBoxType.M_PLANT_LIGHT_STATE, "LB_PlantLight_State", "PlantLightState", 0, Properties.Settings.Default.PinPlantLight)
        {
        }
    }
}
