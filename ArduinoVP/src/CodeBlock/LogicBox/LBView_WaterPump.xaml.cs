/*
 * Edits a water-pump logic box with two integer settings, a run tick and a speed, each picked in a
 * combo box as a variable or constant. InitData loads both from the box's data store, fills the
 * combos and shows them; DoValidation reads them back, and SaveData, GetZenveVo_Source and
 * GetDebugPlayCmd call it before using them. The pin comes from
 * Properties.Settings.Default.PinWaterPump. Init code binds a 10 ms timer slot, the flowchart
 * source writes the speed, delays by the tick and then writes 0, and the debug command packs tick,
 * pin and speed into bytes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommUtil;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox {
    /// <summary>
    /// LogicBox 內的 水泵 顯示的畫面類別
    /// </summary>
    public partial class LBView_WaterPump : LBViewBase {
        /// <summary>
        /// A static readonly value, read once when the class is first used, so later changes to the
        /// setting do not reach it.
        /// </summary>
        private static readonly int CTRL_PIN = Properties.Settings.Default.PinWaterPump;
        public static readonly string KEY_CTRL_TICK = "LB_WATER_PUMP_TICK";
        public static readonly string KEY_CTRL_SPEED = "LB_WATER_PUMP_SPEED";

        public VariableObj CtrlTick { get; set; }
        public VariableObj CtrlSpeed { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public LBView_WaterPump() {
            InitializeComponent();

            // The combos get their items at construction, before InitData selects values in them.
            UpdateVariable();

            IsUsingTimer = true;  //Use Timer
            // The 10 ms unit matches the pTimerList_10ms array that the init code indexes with
            // TimerIx.
            TimerUnit = TimerDelayUnit.TEN_MS; //10 ms
        }

        #region 自訂函式區

        /// <summary>
        /// 初始化 NodeView
        /// </summary>
        protected override void InitNodeView() {
            if (mViewModel == null)
                return;
            InitNodeViewStyle_Module("LB_Water_Pump");
        }

        /// <summary>
        /// 傳入邏輯方塊的屬性值內容，進行自訂的資料內容處理(例如顯示於介面內)
        /// </summary>
        /// <param name="isOnlyUpdateValue">是否只更新數值，不更新結構中的值(拖拉物件到Board或解除Board時，為false, 開啟檔案讀取時，為true, 進行模擬時為true)</param>
        public override void InitData(bool isOnlyUpdateValue) {
            base.InitData(isOnlyUpdateValue);    //一定要執行 base.InitData(isOnlyUpdateValue);
            //以下可自訂程式碼
            this.LogicType = LogicBoxType.M_WATER_PUMP;

            CtrlTick = mLogicBox.GetDataObject<VariableObj>(KEY_CTRL_TICK);
            CtrlSpeed = mLogicBox.GetDataObject<VariableObj>(KEY_CTRL_SPEED);

            UpdateVariable();

            ShowContent();
        }

        /// <summary>
        /// 將目前存取的資料, 在版面上呈現
        /// </summary>
        private void ShowContent() {
            // Selects each stored object in its combo box.
            CommonDataObj.CommonSetVarComboBox(CtrlTick, cmbWaterPumpTick);
            CommonDataObj.CommonSetVarComboBox(CtrlSpeed, cmbWaterPumpSpeed);
        }

        /// <summary>
        /// 將目前畫面中的內容,進行資料保留處理
        /// </summary>
        /// <returns></returns>
        public override bool SaveData() {
            bool isSaveSuccess = base.SaveData();
            if (!isSaveSuccess)
                return isSaveSuccess;

            isSaveSuccess = DoValidation();
            if (isSaveSuccess) {
                mLogicBox.SetDataObject<VariableObj>(KEY_CTRL_TICK, CtrlTick);
                mLogicBox.SetDataObject<VariableObj>(KEY_CTRL_SPEED, CtrlSpeed);
            }

            return isSaveSuccess;
        }

        /// <summary>
        /// 進行輸入欄位的檢查
        /// </summary>
        /// <returns>true:檢查過關</returns>
        protected override bool DoValidation() {
            bool isAllowSave = base.DoValidation();
            if (isAllowSave) {
                VariableObj param = CtrlTick;
                // The tick is read first; if it fails, the speed is not read and CtrlSpeed keeps
                // its earlier object.
                isAllowSave = gDataObj.GetVariableObjFromComboBox(cmbWaterPumpTick, DataTypeEnum.Integer, ref param);
                if (isAllowSave) {
                    CtrlTick = param;

                    param = CtrlSpeed;
                    isAllowSave = gDataObj.GetVariableObjFromComboBox(cmbWaterPumpSpeed, DataTypeEnum.Integer, ref param);
                    if (isAllowSave) {
                        CtrlSpeed = param;
                    }
                }
            }

            return isAllowSave;
        }

        /// <summary>
        /// 負責更新介面之下拉選單之變數內容
        /// </summary>
        public override void UpdateVariable() {
            gDataObj.FillVariableNameInComboBoxWithType(cmbWaterPumpTick, DataTypeEnum.Integer);
            gDataObj.FillVariableNameInComboBoxWithType(cmbWaterPumpSpeed, DataTypeEnum.Integer);
        }

        /// <summary>
        /// 取得 Firmware 運行時會呼叫的正式名稱
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_ProcessName() {
            return "FM_AnalogWritePulseRun";
        }

        /// <summary>
        /// 建立程式碼(class Init) 
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_Init() {
            // A zero id means no task or module slot is assigned, so an empty statement is
            // emitted.
            if (TaskID == 0 || ModuleID == 0)
                return ";";

            ///@[ModuleNo], @[Timer], @[MS], @[Pin], @[Value]
            return string.Format( "FM_AnalogWritePulseInit(&gFCModule[{0}], &gFCTask[{1}].pTimerList_10ms[{2}], {3}, {4}, {5});",
                                    ModuleID - 1, 
                                    TaskID - 1, 
                                    TimerIx, 
                                    CtrlTick.GetCodeVariable_IntType(), 
                                    CTRL_PIN, 
                                    CtrlSpeed.GetCodeVariable_IntType());
        }

        /// <summary>
        /// 建立Debug功能的播放指令資料
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDebugPlayCmd() {
            byte[] cmd = null;

            int val = 0;
            if (DoValidation()) {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                ms.WriteByte(ArduinoProtocol.DBG_PLAY_ANALOG_WRITE_PULSE);
                ms.WriteByte(1);      //模組數量

                val = 0;
                if (CtrlTick != null) {
                    val = CtrlTick.GetIntValue();
                }
                // The tick is split high byte first; for example 300 is sent as 0x01 then 0x2C,
                // and bits above 16 are dropped.
                ms.WriteByte((byte)(val >> 8));         // MS:  高
                ms.WriteByte((byte)(val));              // MS:  低
                ms.WriteByte((byte)CTRL_PIN);           // Pin
                // Only the low 8 bits of the speed are sent.
                ms.WriteByte((byte)(CtrlSpeed.GetIntValue()));    // Speed

                cmd = ms.ToArray();
            }

            return cmd;
        }

        /// <summary>
        /// 取得 Flowchart 形式程式呼叫此模組所應填入的 Code (Paragraph 格式)
        /// </summary>
        /// <returns></returns>
        public override Paragraph GetZenveVo_Source() {
            Paragraph para = new Paragraph();
            if (!DoValidation()) {
                AddSource_Comment(para, "//Setting Error!");
                return para;
            }

            // A constant is parsed and written as a number, and an integer variable as its source
            // name; any other type adds no write step.
            if (CtrlSpeed.IsConst) {
                int speed = StringUtil.ParseInt32(CtrlSpeed.Value);
                AddSource_AnalogWrite(para, "WATER_PUMP_PIN", speed.ToString());
            } else if (CtrlSpeed.Type == DataTypeEnum.Integer) {
                string speed = GetVariableSourceCode(CtrlSpeed, true);
                AddSource_AnalogWrite(para, "WATER_PUMP_PIN", speed);
            }

            // The delay follows the same constant-or-variable rule as the speed.
            if (CtrlTick.IsConst) {
                int tick = StringUtil.ParseInt32(CtrlTick.Value);
                AddSource_Delay(para, tick.ToString());
            } else if (CtrlTick.Type == DataTypeEnum.Integer) {
                string tick = GetVariableSourceCode(CtrlTick, true);
                AddSource_Delay(para, tick);
            }

            // Writing 0 after the delay stops the pump.
            AddSource_AnalogWrite(para, "WATER_PUMP_PIN", "0");

            return para;
        }

        public override Paragraph GetZenveVo_PythonSource() {
            // Reuses the flowchart source, so validation and step order are the same.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
        #endregion
    }
}
