namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// An analog sensor of the farm board. The analog sensors share one board command; the box's
    /// type tells them apart.
    /// </summary>
    public abstract class LBViewAnalogReadBase : LBViewReadBase
    {
        protected LBViewAnalogReadBase(LogicBoxType type, string titleKey, string readName)
            : base(type, titleKey, readName, ArduinoProtocol.DBG_PLAY_ANALOG_DIGITAL_READ)
        {
        }

        protected override byte[] DebugPlayData
        {
            get { return new[] { ArduinoProtocol.DBG_PLAY_ANALOG_DIGITAL_READ, (byte)LogicType }; }
        }
    }
}
