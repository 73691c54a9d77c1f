namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the main board's state into a variable; the board has no debug-play command for it.
    /// </summary>
    public class LBView_MainBoardState : LBViewReadBase
    {
        public LBView_MainBoardState()
            : base(LogicBoxType.M_MAIN_BOARD_STATE, "LB_Main_Board_State", "MainBoardState", 0)
        {
        }
    }
}
