/*
 * Declares delegates for adding and removing connectors, along with enums naming logic box kinds,
 * connector roles, condition links and operators, arithmetic operators, delay units and connector
 * direction.
 */
namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// A connector was added
    /// </summary>
    public delegate void AddConnectorEventHandler(object sender, ConnectorEventArgs e);

    /// <summary>
    /// A connector was removed
    /// </summary>
    public delegate void RemoveConnectorEventHandler(object sender, ConnectorEventArgs e);
    public enum MotorDirection
    {    // 注意大小寫需與 HTML 相符
        FORWARD,
        BACKWARD,
        RIGHT,
        LEFT

    };

    /// <summary>
    /// The members carry no explicit numbers, so their values follow declaration order from UNKNOW
    /// = 0. Inserting a member anywhere but the end shifts every later value.
    /// </summary>
    public enum LogicBoxType
    {
        UNKNOW,
        L_PROGRAM_START,
        L_CONDITION,
        L_LOOP,
        M_LED,
        M_DISTANCE_SENSOR,
        M_DC_MOTOR,
        M_BLUETOOTH,
        M_DELAY,
        M_CONSOLE,
        L_ARITHMETIC,
        M_MATH,
        M_STRING,
        M_MULTI_PROC,
        L_SWITCH,
        M_CUSTOM_MODULE,
        L_LOOP_BREAK,
        M_ROBOTIC_ARM,
        M_WIRELESS_JOYSTICK,
        M_DIGITAL_READ,
        M_DIGITAL_WRITE,
        M_IR_DISTANCE,
        M_HEADLIGHT,
        M_BUZZER,
        M_TEMP_HUM_DHT11,
        M_SOIL_MOISTURE,
        M_RAINDROP,
        M_BRIGHTNESS,
        M_FAN,
        M_WATER_PUMP,
        M_PLANT_LIGHT,
        M_MAIN_BOARD_STATE,
        M_FAN_STATE,
        M_WATER_PUMP_STATE,
        M_PLANT_LIGHT_STATE,
        M_COLOR_LED,
        M_TONE,
        L_EQUATION,
        M_USER_CODE,
        COMMENT
    };

    /// <summary>
    /// The values also follow declaration order, with TASK as 0 and FALSE as 4.
    /// </summary>
    public enum ConnectorDataType
    {
        TASK,
        DO,
        NEXT,
        TRUE,
        FALSE
    };

    public enum ConditionLink
    {
        AND,
        OR
    };

    public enum ConditionOP
    {
        LT,
        LTEQ,
        GT,
        GTEQ,
        EQUAL,
        NOT_EQUAL
    };

    public enum ArithmeticOp
    {
        ADD,
        MINUS,
        MULTI,
        DIVIDE,
        MOD,
        AND,
        OR,
        XOR
    };

    /// <summary>
    /// NONE is declared last, so its value is 3 and a default TimerDelayUnit is TEN_MS, not NONE.
    /// </summary>
    public enum TimerDelayUnit
    {
        TEN_MS,
        SECOND,
        MINUTE,
        NONE
    };
    /// <summary>
    /// UNKNOW is zero, so an unset ConnectorDirection reads as unknown rather than input.
    /// </summary>
    public enum ConnectorDirection
    {
        UNKNOW,
        INPUT,
        OUTPUT
    };
}
