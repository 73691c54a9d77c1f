/*
 * Lets the user pick an integer tick count for a fan pulse and turns that choice into generated
 * init code, a debug-play byte command and a readable source listing. InitData loads the stored
 * tick variable from the logic box and shows it in the combo box. SaveData reads the combo box
 * back into FanTick through DoValidation before storing it. Code generation and the debug command
 * also run DoValidation first, so they use whatever the combo box holds at that moment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using ArduinoVP.CodeBlock.DataType;
namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_Fan.xaml 的互動邏輯
    /// </summary>
    public partial class LBView_Fan : LBViewBase
    {
        /// <summary>
        /// Read from application settings once, when the type is first used, so changing the
        /// setting later in the same run does not move the pin.
        /// </summary>
        static readonly int FAN_PIN = ArduinoVP.Properties.Settings.Default.PinFan;

        /// <summary>
        /// The pin that the box drives, and its name in the source view; LBView_PlantLight drives
        /// another.
        /// </summary>
        protected virtual int Pin => FAN_PIN;
        protected virtual string PinName => "FAN_PIN";
        
        /// <summary>
        /// Key under which the tick variable is both stored and loaded in the logic box data.
        /// </summary>
        public static readonly string KEY_FAN_TICK    = "LB_FAN_TICK";

        #region Fan
        public VariableObj FanTick { get; set; }
        #endregion

        #region Init
        public LBView_Fan()
        {
            InitializeComponent();

            // Filled here so the combo box already lists integer variables before InitData runs.
            this.UpdateVariable();

            this.IsUsingTimer = true;
            // The ten-millisecond unit matches the pTimerList_10ms array that GetZenveVo_Init
            // indexes with TimerIx.
            this.TimerUnit = TimerDelayUnit.TEN_MS;
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
            {
                return;
            }
            this.InitNodeViewStyle_Module("LB_Fan");
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            this.LogicType = LogicBoxType.M_FAN;

            // UpdateVariable refreshes the list of choices before ShowContent selects this
            // variable in it.
            this.FanTick = this.mLogicBox.GetDataObject<VariableObj>(KEY_FAN_TICK);

            this.UpdateVariable();
            this.ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(this.FanTick, this.cmbFanTick);
        }

        #endregion

        #region INI Save & Data Validation
        public override bool  SaveData()
        {
            bool bSuccess = base.SaveData();
            if (!bSuccess)
                return bSuccess;
            // The tick is stored only if validation passes, so a failed check leaves the
            // previously saved value in the logic box.
            bSuccess = this.DoValidation();
            if (bSuccess)
            {
                //successfully saved
                this.mLogicBox.SetDataObject(KEY_FAN_TICK, this.FanTick);
            }
            return bSuccess;
        }

        protected override bool DoValidation()
        {
            bool bSuccess = base.DoValidation(); 
            if (bSuccess)
            {
                //!!Check if the input correct
                VariableObj obj = this.FanTick;
                // obj starts as the current FanTick and is passed by ref, and only Integer-typed
                // entries are accepted; FanTick is replaced only on success.
                bSuccess = this.gDataObj.GetVariableObjFromComboBox(cmbFanTick, DataTypeEnum.Integer, ref obj);
                if (bSuccess)
                    this.FanTick = obj;
            }
            return bSuccess;
        }

        #endregion

        #region UI event
        #endregion

        #region UpdateVariable, CheckVariable and Other functions
        public override void  UpdateVariable()
        {
            this.gDataObj.FillVariableNameInComboBoxWithType(cmbFanTick, DataTypeEnum.Integer);
        }
        #endregion

        #region ArduinoVP Specific: Felis code
        public override string GetZenveVo_ProcessName()
        {
            return "FM_DigitalPulseRun";
        }

        public override string GetZenveVo_Init()
        {
            // A zero ID means no task or module is assigned, so an empty statement is emitted.
            // Otherwise IDs are treated as one-based: ModuleID 3 indexes gFCModule[2].
            if (this.TaskID == 0 || this.ModuleID == 0)
            {
                return ";";
            }

            return string.Format("FM_DigitalPulseInit(&gFCModule[{0}], &gFCTask[{1}].pTimerList_10ms[{2}], {3}, {4}, {5}, {6});"
                , this.ModuleID-1
                , this.TaskID-1
                , this.TimerIx
                , this.FanTick.GetCodeVariable_IntType(0)
                , Pin
                , 1
                , 1
                );
        }
        #endregion

        #region Arduino Specific: Debug Play
        public override byte[] GetDebugPlayCmd()
        {
            byte[] cmd = null;
            int v = 0;
            // When validation fails, no command is built and null is returned.
            if (this.DoValidation())
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                ms.WriteByte(ArduinoProtocol.DBG_PLAY_DIGITAL_PULSE);

                ms.WriteByte(1); //Number of pair of parameters below

                v = 0;
                // With no tick variable, the pulse length sent is 0.
                if (this.FanTick != null)
                    v = this.FanTick.GetIntValue(0);
                // The tick is sent high byte first: 300 (0x012C) becomes the bytes 1 and 44. Only
                // the low 16 bits survive.
                ms.WriteByte((byte)(v >> 8)); //Only allow 16 bit (0 ~ 65535)
                ms.WriteByte((byte)v); 
                ms.WriteByte((byte)Pin); //A pin number
                ms.WriteByte(1); //1, start at initial as HIGH
                ms.WriteByte(1); //Turn ON

                cmd = ms.ToArray();
            }
            return cmd;
        }
        #endregion

        #region Generate Source Code
        public override Paragraph GetZenveVo_Source()
        {
            Paragraph p = new Paragraph();
            if (!this.DoValidation())
            {
                this.AddSource_Comment(p, "//Setting Error!");
            }
            else
            {

                this.AddSource_DigitalWrite(p, PinName, "HIGH");
                // A constant is parsed to an integer with 0 passed as the default, then written as
                // a literal delay.
                if(this.FanTick.IsConst)
                {
                    int tick = CommUtil.StringUtil.ParseInt32(this.FanTick.Value, 0);
                    this.AddSource_Delay(p, tick.ToString());
                }
                else if(this.FanTick.Type == DataTypeEnum.Integer)
                {
                    // A variable that is neither a constant nor an Integer gets no delay, so the
                    // listing shows HIGH followed directly by LOW.
                    string tick = LBViewBase.GetVariableSourceCode(this.FanTick, true);
                    this.AddSource_Delay(p, tick);
                }

                
                this.AddSource_DigitalWrite(p, PinName, "LOW");
            }
            return p;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            // The Python listing is the C-style listing with semicolons removed, so changes to
            // GetZenveVo_Source carry over to it.
            return this.AddPythonSource_RemoveSemicolon(this.GetZenveVo_Source());
        }
        #endregion
    }
}
