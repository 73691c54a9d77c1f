/*
 * Configures a buzzer block whose only setting is an integer tick variable, and turns it into
 * three outputs: an FM_DigitalPulseInit call bound to a 10 ms timer slot, a debug-play byte
 * command for the board, and C-style (and semicolon-free Python) source that drives the buzzer pin
 * HIGH, delays, then LOW. InitData loads the stored tick and shows it, DoValidation reads the
 * combo box back into BuzzerTick, and SaveData writes it to the logic box only after validation
 * passes. The debug command and source generators call DoValidation first, so the combo box
 * selection decides what they emit.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using ArduinoVP.CodeBlock;
using ArduinoVP.CodeBlock.DataType;
using CommUtil;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_Buzzer.xaml 的互動邏輯
    /// </summary>
    public partial class LBView_Buzzer : LBViewBase
    {
        public VariableObj BuzzerTick { get; set; }

        /// <summary>
        /// Read from application settings once, when the type initialises; the init call and debug
        /// command use this number, while the generated source names the symbol BUZZER_PIN instead.
        /// </summary>
        private static readonly int BUZZER_PIN = Properties.Settings.Default.PinBuzzer;
        public static readonly string KEY_BUZZER_TICK = "LB_BUZZER_TICK";
        
                
        public LBView_Buzzer() : base()
        {
            InitializeComponent();

            UpdateVariable();

            IsUsingTimer = true;
            TimerUnit = TimerDelayUnit.TEN_MS;          
        }

        override protected void InitNodeView()
        {
            if (mViewModel == null) 
                return;

            InitNodeViewStyle_Module("MW_Buzzer");            
        }

        override public void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);
            LogicType = LogicBoxType.M_BUZZER;            

            // Read under the same key SaveData writes, so renaming the key strands blocks saved
            // earlier.
            BuzzerTick = mLogicBox.GetDataObject<VariableObj>(KEY_BUZZER_TICK);

            UpdateVariable();
            ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(BuzzerTick, cmbBuzzerTick);
        }

        override public bool SaveData()
        {
            bool isOk = base.SaveData();
            if (!isOk) return isOk;

            isOk = DoValidation();
            if (isOk)
            {                
                mLogicBox.SetDataObject<VariableObj>(KEY_BUZZER_TICK, BuzzerTick);
            }

            return isOk;
        }

        override protected bool DoValidation()
        {            
            bool isValid = base.DoValidation();
            if (isValid)
            {
                var variable = BuzzerTick;
                // The ref argument lets the helper hand back a variable; BuzzerTick takes it only
                // on success, so a failed read keeps the previous value.
                isValid = gDataObj.GetVariableObjFromComboBox(cmbBuzzerTick, DataTypeEnum.Integer, ref variable);
                if (isValid) BuzzerTick = variable;
            }

            return isValid;
        }


        override public void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBoxWithType(cmbBuzzerTick, DataTypeEnum.Integer);
        }

        override public string GetZenveVo_ProcessName()
        {
            return "FM_DigitalPulseRun";
        }

        override public string GetZenveVo_Init()
        {
            // IDs are one-based, with zero meaning unassigned, and in that case only an empty
            // statement is emitted; otherwise ModuleID 3 and TaskID 2 index gFCModule[2] and
            // gFCTask[1].
            if (TaskID == 0 || ModuleID == 0)
                return ";";
            else
            {
                return string.Format("FM_DigitalPulseInit(&gFCModule[{0}], &gFCTask[{1}].pTimerList_10ms[{2}], {3}, {4}, {5}, {6});",
                                    ModuleID - 1, TaskID - 1, TimerIx, BuzzerTick.GetCodeVariable_IntType(0), BUZZER_PIN,1, 1);
            }
        }

        override public byte[] GetDebugPlayCmd()
        {
            byte[] retByteCmd = null;
            int value = 0;

            // 設定入力チェック
            if (!DoValidation())
            {
                return null;
            }

            MemoryStream bytecmd = new MemoryStream();
            bytecmd.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
            bytecmd.WriteByte(ArduinoProtocol.DBG_PLAY_DIGITAL_PULSE);
            bytecmd.WriteByte(1);       //モジュールID必要なかった。でもちょっと気持ち悪く感じるので決めうち

            //HIBYTE(WORD(フレーム数)), LOBYTE(WORD(フレーム数))
            value = 0;
            // A null tick sends zero; only the low 16 bits go out, high byte first, so 300 becomes
            // 0x01 then 0x2C.
            if (BuzzerTick != null) value = BuzzerTick.GetIntValue(0);
            bytecmd.WriteByte((byte)(value >> 8));                      //(HIBYTE(WORD(フレーム数)))
            bytecmd.WriteByte((byte)(value));                           //(LOBYTE(WORD(フレーム数)))

            //デジタル出力ピン
            bytecmd.WriteByte((byte)BUZZER_PIN);

            //WriteHIGH? / WriteLOW?, 復帰
            bytecmd.WriteByte(1);
            // Level and recover bytes are both 1, matching the fixed arguments in
            // GetZenveVo_Init.
            bytecmd.WriteByte(1);

            retByteCmd = bytecmd.ToArray();

            return retByteCmd;
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph para = new Paragraph();
            if (!DoValidation())
            {                
                AddSource_Comment(para, "//Setting Error!");
                return para;
            }
            AddSource_DigitalWrite(para, "BUZZER_PIN", "HIGH");

            // Constants are parsed to an int with 0 as the fallback, e.g. "50" emits a delay of
            // 50; a tick that is neither constant nor Integer emits no delay, so HIGH is followed
            // directly by LOW.
            if (BuzzerTick.IsConst)
            {
                int value = StringUtil.ParseInt32(BuzzerTick.Value, 0);
                AddSource_Delay(para, value.ToString());
            }
            else if (BuzzerTick.Type == DataTypeEnum.Integer)
            {
                string variable = GetVariableSourceCode(BuzzerTick, true);
                AddSource_Delay(para, variable);
            }
            AddSource_DigitalWrite(para, "BUZZER_PIN", "LOW");

            return para;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
        
    }
}
