namespace ArduinoVP.CodeBlock.LogicBox
{
    public enum LED_Style
    {
        /// <summary>
        /// 点灯／消灯
        /// </summary>
        ON_OFF,

        /// <summary>
        /// フェードイン・アウト
        /// </summary>
        PWM,

        SideToSide,
    }
}
