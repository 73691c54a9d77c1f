/*
 * Builds and emits a tone block that drives the configured tone pin with a frequency and a
 * duration tick, each an integer variable or constant. The frequency box holds integer variables
 * plus a list of named integer constants built once in the constructor, and ShowContent reselects
 * a matching constant when no item is selected. DoValidation reads both boxes back, SaveData
 * stores them under two keys, and the generators produce the init call, a byte command for debug
 * play, and the displayed C and Python source. The block uses a 10 ms timer, whose slot index goes
 * into the init call.
 */
namespace ArduinoVP.CodeBlock.LogicBox {
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using ArduinoVP.CodeBlock.DataType;

    using CommUtil;

    using ArduinoVP.Properties;

    using System.Collections.Generic;

    /// <summary>
    /// Interaction logic for LBView_Tone.xaml
    /// </summary>
    public partial class LBView_Tone : LBViewBase
    {

        #region Const

        /// <summary>
        /// Tone Pin 번호
        /// </summary>
        private static readonly int CTRL_PIN = Settings.Default.PinTone;

        /// <summary>
        /// Keys for storing the tick and frequency operands in the logic box; InitData and SaveData
        /// share them.
        /// </summary>
        public static readonly string KEY_CTRL_TICK = "LB_TONE_TICK";
        public static readonly string KEY_CTRL_FREQ = "LB_TONE_FREQ";

        #endregion




        #region Properties

        /// <summary>
        /// Gets or sets the tone duration tick
        /// </summary>
        public VariableObj CtrlTick { get; set; }


        /// <summary>
        /// Gets or sets the tone frequency
        /// </summary>
        public VariableObj CtrlFreq { get; set; }





        #endregion




        #region Fields

        /// <summary>
        /// Named integer constants offered next to variables in the frequency box, created once per
        /// view.
        /// </summary>
        private List<VariableObj> mConst_Music;

        #endregion




        #region Constructor

        public LBView_Tone()
        {
            InitializeComponent();

            UpdateVariable();

            // Marks the block as needing a timer in TEN_MS units; GetZenveVo_Init passes its slot
            // through TimerIx.
            IsUsingTimer = true;
            TimerUnit = TimerDelayUnit.TEN_MS;

            // Built once here and reused by every later UpdateVariable call.
            this.mConst_Music = CreateConst_Music();
        }


        /// <summary>
        /// Creates 36 integer constants, twelve for each of the name groups 4, 5 and 6, with values
        /// rising entry by entry from 262 to 1976.
        /// </summary>
        List<VariableObj> CreateConst_Music()
        {
            return new List<VariableObj>()
            {
                gDataObj.CreateConstVariable_Int("C4", 262),
                gDataObj.CreateConstVariable_Int("CS4", 277),
                gDataObj.CreateConstVariable_Int("D4", 294),
                gDataObj.CreateConstVariable_Int("DS4", 311),
                gDataObj.CreateConstVariable_Int("E4", 330),
                gDataObj.CreateConstVariable_Int("F4", 349),
                gDataObj.CreateConstVariable_Int("FS4", 370),
                gDataObj.CreateConstVariable_Int("G4", 392),
                gDataObj.CreateConstVariable_Int("GS4", 415),
                gDataObj.CreateConstVariable_Int("A4", 440),
                gDataObj.CreateConstVariable_Int("AS4", 466),
                gDataObj.CreateConstVariable_Int("B4", 494),

                gDataObj.CreateConstVariable_Int("C5", 523),
                gDataObj.CreateConstVariable_Int("CS5", 554),
                gDataObj.CreateConstVariable_Int("D5", 587),
                gDataObj.CreateConstVariable_Int("DS5", 622),
                gDataObj.CreateConstVariable_Int("E5", 659),
                gDataObj.CreateConstVariable_Int("F5", 698),
                gDataObj.CreateConstVariable_Int("FS5", 740),
                gDataObj.CreateConstVariable_Int("G5", 784),
                gDataObj.CreateConstVariable_Int("GS5", 831),
                gDataObj.CreateConstVariable_Int("A5", 880),
                gDataObj.CreateConstVariable_Int("AS5", 932),
                gDataObj.CreateConstVariable_Int("B5", 988),

                gDataObj.CreateConstVariable_Int("C6", 1047),
                gDataObj.CreateConstVariable_Int("CS6", 1109),
                gDataObj.CreateConstVariable_Int("D6", 1175),
                gDataObj.CreateConstVariable_Int("DS6", 1245),
                gDataObj.CreateConstVariable_Int("E6", 1319),
                gDataObj.CreateConstVariable_Int("F6", 1397),
                gDataObj.CreateConstVariable_Int("FS6", 1480),
                gDataObj.CreateConstVariable_Int("G6", 1568),
                gDataObj.CreateConstVariable_Int("GS6", 1661),
                gDataObj.CreateConstVariable_Int("A6", 1760),
                gDataObj.CreateConstVariable_Int("AS6", 1865),
                gDataObj.CreateConstVariable_Int("B6", 1976),
            };
        }

        #endregion






        #region LBViewBase members

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;


            InitNodeViewStyle_Module("LB_Tone");
        }


        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            //Chapter2, Chapter 7. Base code
            LogicType = LogicBoxType.M_TONE;

            // Either operand can be null for a new block; GetZenveVo_Source checks both before
            // using them.
            CtrlTick = mLogicBox.GetDataObject<VariableObj>(KEY_CTRL_TICK);
            CtrlFreq = mLogicBox.GetDataObject<VariableObj>(KEY_CTRL_FREQ);
            UpdateVariable();
            ShowContent();
        }

        private void ShowContent()
        {
            //Chapter2, Chapter 7. Base code
            CommonDataObj.CommonSetVarComboBox(CtrlTick, cmbToneTick);
            CommonDataObj.CommonSetVarComboBox(CtrlFreq, cmbToneFreq);
            // Runs after the selection so that a stored constant which was not matched as an item
            // can still be matched by its value.
            FixComboBox_Music(cmbToneFreq);
        }
        /// <summary>
        /// When nothing is selected, parses the box text as an integer (-1 if it does not parse)
        /// and selects the first non-system constant whose integer value equals it. For example,
        /// text "440" selects the constant holding 440. Variables and system constants are never
        /// matched.
        /// </summary>
        void FixComboBox_Music(System.Windows.Controls.ComboBox box)
        {
            if (box.SelectedIndex == -1)
            {
                int value = CommUtil.StringUtil.ParseInt32(box.Text, -1);
                for (int i = 0; i < box.Items.Count; i++)
                {
                    VariableObj item = box.Items[i] as VariableObj;
                    if (item != null && item.IsConst && item.IsSystemVar == false)
                    {
                        if (value == item.GetIntValue(0))
                        {
                            box.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        public override bool SaveData()
        {
            //Chapter2, Chapter 7. Base code
            bool ok = base.SaveData();
            // A base failure returns at once, and neither box is read.
            if (!ok) return ok;

            ok = DoValidation();
            if (ok)
            {
                mLogicBox.SetDataObject<VariableObj>(KEY_CTRL_TICK, CtrlTick);
                mLogicBox.SetDataObject<VariableObj>(KEY_CTRL_FREQ, CtrlFreq);
            }
            return ok;
        }

        protected override bool DoValidation()
        {
            //Chapter2, Chapter 7. Base code
            bool ok = base.DoValidation();
            if (ok)
            {
                VariableObj obj = this.CtrlTick;
                // The duration must be an Integer variable or constant; on failure CtrlTick keeps
                // its old value.
                ok = gDataObj.GetVariableObjFromComboBox(cmbToneTick, DataTypeEnum.Integer, ref obj);
                if (ok)
                {
                    this.CtrlTick = obj;
                }

                obj = this.CtrlFreq;
                // Both boxes are checked, so each shows its own error; the block is valid only
                // when both are.
                if (gDataObj.GetVariableObjFromComboBox(cmbToneFreq, DataTypeEnum.Integer, ref obj))
                {
                    this.CtrlFreq = obj;
                }
                else
                {
                    ok = false;
                }
            }
            return ok;
        }

        public override void UpdateVariable()
        {
            //Chapter2, Chapter 7. Base code
            gDataObj.FillVariableNameInComboBoxWithType(cmbToneTick, DataTypeEnum.Integer);
            // Frequency box gets integer variables together with the named constants in
            // mConst_Music.
            CommonUpdateIntegerVariableWithConst(cmbToneFreq, mConst_Music);
        }


        public override string GetZenveVo_ProcessName()
        {
            return "FM_ToneRun";
        }
        public override string GetZenveVo_Init()
        {
            // Emits only an empty statement until the block has both a task and a module.
            if (this.TaskID == 0 || this.ModuleID == 0)
                return ";";

            // IDs are 1-based and become 0-based indexes, so ModuleID 2 and TaskID 1 give
            // gFCModule[1] and gFCTask[0]. The arguments follow the timer slot and pin with
            // frequency, then tick.
            return string.Format("FM_ToneInit(&gFCModule[{0}], &gFCTask[{1}].pTimerList_10ms[{2}], {3}, {4}, {5});",
                                 ModuleID - 1, TaskID - 1, TimerIx, CTRL_PIN,
                                 CtrlFreq.GetCodeVariable_IntType(0),
                                 CtrlTick.GetCodeVariable_IntType(0));


        }


        /// <summary>
        /// Returns null when validation fails. Otherwise it returns 8 bytes: command code, play
        /// type, block id 1, pin, then frequency and tick as 16-bit values.
        /// </summary>
        public override byte[] GetDebugPlayCmd()
        {
            //Chapter 7
            byte[] cmds = null;
            int val = 0;
            if (DoValidation())
            {
                MemoryStream stream = new MemoryStream();
                stream.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                stream.WriteByte(ArduinoProtocol.DBG_PLAY_TONE);
                stream.WriteByte(1);                                    //LB ID
                stream.WriteByte((byte)CTRL_PIN);           //Pin
                val = CtrlTick == null ? 0 : CtrlFreq.GetIntValue(0);    //Freq
                // Each value is written high byte first and cut to 16 bits, so 440 becomes 0x01
                // then 0xB8.
                stream.WriteByte((byte)(val >> 8));  //H
                stream.WriteByte((byte)(val)); //L

                val = CtrlTick == null ? 0 : CtrlTick.GetIntValue(0);
                stream.WriteByte((byte)(val >> 8));  //H
                stream.WriteByte((byte)(val)); //L
                cmds = stream.ToArray();
            }
            return cmds;
        }


        public override System.Windows.Documents.Paragraph GetZenveVo_Source()
        {
            //Chapter2, Chapter 7. Base code
            System.Windows.Documents.Paragraph line = new System.Windows.Documents.Paragraph();
            // The null checks guard the operand access below, on top of validation.
            if (!DoValidation() || CtrlFreq == null || CtrlTick == null)
            {
                AddSource_Comment(line, "//Setting Error!");
                return line;
            }

            string str_Freq;
            string str_Tick;
            str_Freq = string.Empty;
            str_Tick = string.Empty;

            // Constants are reparsed as int, so text that does not parse shows as 0. Integer
            // variables use their source-code name, and any other non-constant type leaves the
            // field empty.
            if (CtrlFreq.IsConst)
            {
                int freq = StringUtil.ParseInt32(CtrlFreq.Value, 0);
                str_Freq = freq.ToString();
            }
            else if (CtrlFreq.Type == DataTypeEnum.Integer)
            {
                str_Freq = LBViewBase.GetVariableSourceCode(CtrlFreq, true);
            }

            if (CtrlTick.IsConst)
            {
                int tick = StringUtil.ParseInt32(CtrlTick.Value, 0);
                str_Tick = tick.ToString();
            }
            else if (CtrlTick.Type == DataTypeEnum.Integer)
            {
                str_Tick = LBViewBase.GetVariableSourceCode(CtrlTick, true);
            }


            // The pin number is read from the same setting as CTRL_PIN.
            AddSource_Tone(line, Settings.Default.PinTone.ToString(),
                           str_Freq, str_Tick);

            return line;
        }


        public override System.Windows.Documents.Paragraph GetZenveVo_PythonSource()
        {
            // Python source is the C-style paragraph passed through
            // AddPythonSource_RemoveSemicolon.
            return AddPythonSource_RemoveSemicolon(this.GetZenveVo_Source());
        }

        #endregion

    }
}
