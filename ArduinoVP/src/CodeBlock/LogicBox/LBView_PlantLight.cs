namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Turns the plant light on for a duration, as LBView_Fan does the fan, on its own pin.
    /// </summary>
    public class LBView_PlantLight : LBView_Fan
    {
        protected override int Pin => Properties.Settings.Default.PinPlantLight;
        protected override string PinName => "PLANT_LIGHT_PIN";

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;
            InitNodeViewStyle_Module("LB_PlantLight_Module");
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);
            LogicType = LogicBoxType.M_PLANT_LIGHT;
        }
    }
}
