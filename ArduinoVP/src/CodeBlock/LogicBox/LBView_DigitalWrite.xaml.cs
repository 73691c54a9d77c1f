/*
 * Configures a digital-write block from four settings (duration, pin, level and a recover flag)
 * and emits the same three outputs as the buzzer block: an FM_DigitalPulseInit call on a 10 ms
 * timer slot, a debug-play byte command, and C-style or Python source. Level falls back to the
 * first entry of mConst_HighLow, built in the constructor. DoValidation copies all four settings
 * out of the controls in a fixed order, and SaveData, the debug command and the source generators
 * depend on it succeeding. With recovery on, the generated source saves the pin's prior state and
 * restores it after the delay.
 */
using System;
using System.Collections.Generic;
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
    /// LBView_DigitalWrite.xaml の相互作用ロジック
    /// </summary>
    public partial class LBView_DigitalWrite : LBViewBase
    {
        public VariableObj Delay { get; set; }
        public VariableObj Pin { get; set; }
        public VariableObj Level { get; set; }
        /// <summary>
        /// Stored as an int, 1 when chkIsRecover is ticked and 0 otherwise; the source generator
        /// tests for exactly 1.
        /// </summary>
        public int RecoverState { get; set; }

        /// <summary>
        /// Built once in the constructor and offered in cmbLevel next to Integer variables; its
        /// first entry is the default Level.
        /// </summary>
        private List<VariableObj> mConst_HighLow;

        /// <summary>
        /// Keys into the logic box store; InitData reads and SaveData writes under the same
        /// strings, so changing one strands data saved earlier.
        /// </summary>
        public static readonly string KEY_DG_LEVEL = "LB_DG_LEVEL";
        public static readonly string KEY_DG_DELAY = "LB_DG_DELAY";
        public static readonly string KEY_DG_IS_RECOVER = "LB_DG_IS_RECOVER";
        public static readonly string KEY_DG_PIN = "LB_DG_PIN";
        
        public LBView_DigitalWrite() : base()
        {
            InitializeComponent();            

            mConst_HighLow = CreateConst_HighLow();

            IsUsingTimer = true;
            TimerUnit = TimerDelayUnit.TEN_MS;
            
        }

        override protected void InitNodeView()
        {
            if (mViewModel == null)
                return;

            InitNodeViewStyle_Function("MW_Digital_Write");
        }

        override public void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);
            LogicType = LogicBoxType.M_DIGITAL_WRITE;

            Delay = mLogicBox.GetDataObject<VariableObj>(KEY_DG_DELAY);
            Pin = mLogicBox.GetDataObject<VariableObj>(KEY_DG_PIN);
            Level = mLogicBox.GetDataObject<VariableObj>(KEY_DG_LEVEL);
            RecoverState = mLogicBox.GetDataInt(KEY_DG_IS_RECOVER, 0);

            // A block saved without a level starts on the first constant rather than null.
            if (Level == null) Level = mConst_HighLow[0];
            
            UpdateVariable();
            ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(Delay, cmbDuration);
            
            CommonDataObj.CommonSetVarComboBox(Pin, cmbPin);
            CommonDataObj.CommonSetVarComboBox(Level, cmbLevel);

            chkIsRecover.IsChecked = (RecoverState != 0);
        }

        override public bool SaveData()
        {
            bool isOk = base.SaveData();
            if (!isOk) return isOk;

            isOk = DoValidation();
            if (isOk)
            {
                mLogicBox.SetDataObject<VariableObj>(KEY_DG_DELAY, Delay);
                mLogicBox.SetDataObject<VariableObj>(KEY_DG_PIN, Pin);
                mLogicBox.SetDataObject<VariableObj>(KEY_DG_LEVEL, Level);
                mLogicBox.SetDataInt(KEY_DG_IS_RECOVER, RecoverState);
            }

            return isOk;
        }

        override protected bool DoValidation()
        {
            bool isValid = base.DoValidation();
            VariableObj variable = null;

            //Validation
            if (isValid)
            {
                variable = Delay;
                // Each read runs only if all earlier ones passed, so a bad duration leaves Pin,
                // Level and RecoverState untouched; a property changes only on a successful read.
                isValid = gDataObj.GetVariableObjFromComboBox(cmbDuration, DataTypeEnum.Integer, ref variable);
                if (isValid) Delay = variable;
            }

            if (isValid)
            {
                variable = Pin;
                isValid = gDataObj.GetVariableObjFromComboBox(cmbPin, DataTypeEnum.Integer, ref variable);
                if (isValid) Pin = variable;
            }

            if (isValid)
            {
                variable = Level;
                isValid = gDataObj.GetVariableObjFromComboBox(cmbLevel, DataTypeEnum.Integer, ref variable);
                if (isValid) Level = variable;
            }

            if (isValid)
            {
                // Compared with true because IsChecked is a nullable bool; an indeterminate box
                // counts as unticked.
                RecoverState = (chkIsRecover.IsChecked == true) ? 1 : 0;
            }

            return isValid;
        }


        override public void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBoxWithType(cmbDuration, DataTypeEnum.Integer);
            gDataObj.FillVariableNameInComboBoxWithType(cmbPin, DataTypeEnum.Integer);
            // Level accepts the mConst_HighLow entries as well as Integer variables, unlike the
            // two plain variable lists above.
            CommonUpdateIntegerVariableWithConst(cmbLevel, mConst_HighLow);
        }

        override public string GetZenveVo_ProcessName()
        {
            return "FM_DigitalPulseRun";
        }

        override public string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0)
                return ";";
            else
            {
                // Argument order is timer slot, duration, pin, level, recover flag; 4 is the
                // fallback GetCodeVariable_IntType receives for the pin and 0 for duration and
                // level.
                return string.Format("FM_DigitalPulseInit(&gFCModule[{0}], &gFCTask[{1}].pTimerList_10ms[{2}], {3}, {4}, {5}, {6});",
                                    ModuleID - 1, TaskID - 1, TimerIx, Delay.GetCodeVariable_IntType(0), Pin.GetCodeVariable_IntType(4), Level.GetCodeVariable_IntType(0), RecoverState);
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
            // Duration goes out as two bytes, high first, from its low 16 bits: 250 gives 0x00,
            // 0xFA; pin, level and recover each take one byte, so only their low 8 bits survive.
            if (Delay != null) value = Delay.GetIntValue(0);
            bytecmd.WriteByte((byte)(value >> 8));                      //(HIBYTE(WORD(フレーム数)))
            bytecmd.WriteByte((byte)(value));                           //(LOBYTE(WORD(フレーム数)))

            //デジタル出力ピン
            value = 4;
            if (Pin != null) value = Pin.GetIntValue(4);
            bytecmd.WriteByte((byte)value);

            value = 0;
            if (Level != null) value = Level.GetIntValue(0);
            //WriteHIGH? / WriteLOW?, 復帰
            bytecmd.WriteByte((byte)value);
            bytecmd.WriteByte((byte)RecoverState);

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

            string pinNo = "";
            string digitalLevel = "";

            // Pin
            if (Pin.IsConst)
            {
                // A constant pin is parsed with fallback 4 and written as a number; a variable pin
                // is written by name.
                int value = StringUtil.ParseInt32(Pin.Value, 4);
                pinNo = value.ToString();

            }
            else
            {
                pinNo = GetVariableSourceCode(Pin, true);
            }
            // Level

            if (Level.IsConst)
            {
                // Constant level 0 becomes LOW and any other number HIGH, e.g. "1" gives HIGH; a
                // variable level is emitted by name.
                if (StringUtil.ParseInt32(Level.Value, 0) == 0)
                {
                    digitalLevel = "LOW";
                }
                else
                {
                    digitalLevel = "HIGH";
                }

            }
            else
            {
                digitalLevel = GetVariableSourceCode(Level, true);
            }



            // The read comes before the pin mode and write so orignalPinState holds the pin's
            // state from before this block changes it.
            if (RecoverState == 1) // recover
            {
                AddSource_Initial_Int(para, "orignalPinState", "LOW");
                AddSource_DigitalRead(para, "orignalPinState", pinNo);
            }

            AddSource_PinMode(para, pinNo, "OUTPUT");
            AddSource_DigitalWrite(para, pinNo, digitalLevel);

            // As in the buzzer block, a Delay that is neither constant nor Integer emits no delay
            // line, so the restore write would follow the level write directly.
            if (Delay.IsConst)
            {
                int value = StringUtil.ParseInt32(Delay.Value, 0);
                AddSource_Delay(para, value.ToString());
            }
            else if (Delay.Type == DataTypeEnum.Integer)
            {
                string variable = GetVariableSourceCode(Delay, true);
                AddSource_Delay(para, variable);
            }

            if (RecoverState == 1) // recover
            {
                // Writes the saved value back after the delay so the pin returns to its prior
                // level.
                AddSource_DigitalWrite(para, pinNo, "orignalPinState");
            }

            return para;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
