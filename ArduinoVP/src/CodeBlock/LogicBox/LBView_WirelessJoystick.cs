namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the wireless (PS2) gamepad into a variable.
    /// </summary>
    public class LBView_WirelessJoystick : LBViewReadBase
    {
        public LBView_WirelessJoystick()
            : base(LogicBoxType.M_WIRELESS_JOYSTICK, "MW_WirelessJoystick", "WirelessJoystick", ArduinoProtocol.DBG_PLAY_READ_PS2_GAMEPAD)
        {
        }
    }
}
