namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads what the Bluetooth module received into a variable.
    /// </summary>
    public class LBView_Bluetooth : LBViewReadBase
    {
        public LBView_Bluetooth()
            : base(LogicBoxType.M_BLUETOOTH, "MW_Bluetooth", "Bluetooth", ArduinoProtocol.DBG_PLAY_BLUETOOTH)
        {
        }
    }
}
