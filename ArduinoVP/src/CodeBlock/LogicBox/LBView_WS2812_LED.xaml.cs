/*
 * Edits a three-channel WS2812 colour LED logic box and turns its settings into generated init
 * code, flowchart and Python source, and debug-play bytes. InitData reads the stored on/off
 * bitmask, mode, version and three PWM variables from the box's data store. It fills the combo
 * boxes through UpdateVariable, then ShowContent puts the values onto the checkboxes and combos.
 * DoValidation reads the screen back into LED_Type, LED_Value and LED_PWM_LIST, and SaveData,
 * GetZenveVo_Source and GetDebugPlayCmd call it first so they work from the current screen. In
 * ON_OFF mode bit i of LED_Value gives channel i a level of 100 or 0; in PWM mode each channel
 * takes its own variable or constant.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommUtil;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox {
    /// <summary>
    /// LogicBox 內的 WS2812彩色LED 顯示的畫面類別
    /// </summary>
    public partial class LBView_WS2812_LED : LBViewBase {
        /// <summary>
        /// Version written into a box that has no stored version; any version above zero turns on
        /// the PWM variable list and the type selector.
        /// </summary>
        public static readonly int LED_VERSION = 1;

        public static readonly string KEY_LED_VERSION = "LB_LED_VERSION";
        /// <summary>
        /// Stored as an int bitmask: bit 0 for LED 1, bit 1 for LED 2, bit 2 for LED 3.
        /// </summary>
        public static readonly string KEY_LED_VALUE = "LB_LEV_VALUE";
        public static readonly string KEY_LED_TYPE = "LB_LEV_TYPE";
        public static readonly string KEY_LED_PWM_1 = "LB_LED_PWM_1";
        public static readonly string KEY_LED_PWM_2 = "LB_LED_PWM_2";
        public static readonly string KEY_LED_PWM_3 = "LB_LED_PWM_3";

        /// <summary>
        /// Clamp range for the PWM bytes in the debug-play command.
        /// </summary>
        private static readonly int MIN_PWM_VALUE = 0;
        private static readonly int MAX_PWM_VALUE = 100;

        public int LED_Value { get; set; }
        public LED_WS2812_Style LED_Type { get; set; }
        public int LED_Version { get; set; }
        /// <summary>
        /// One entry per channel, in the same order as mLedPwms and KEY_LED_PWM_LIST; SaveData and
        /// the PWM code index 0 to 2, so it needs three entries whenever LED_Version is above zero.
        /// </summary>
        public List<VariableObj> LED_PWM_LIST { get; set; }
        public List<string> KEY_LED_PWM_LIST { get; set; }

        private List<CheckBox> mLedBoxes;
        private List<ComboBox> mLedPwms;
        /// <summary>
        /// Element 0 of this list is the fallback for a PWM setting that is missing from the store.
        /// </summary>
        private List<VariableObj> mConst_OnOff;

        public enum LED_WS2812_Style {
            ON_OFF,
            PWM
        }

        /// <summary>
        /// constructor
        /// </summary>
        public LBView_WS2812_LED() {
            InitializeComponent();

            // Index i means the same channel in mLedBoxes, mLedPwms and KEY_LED_PWM_LIST, and bit
            // i in LED_Value.
            mLedBoxes = new List<CheckBox>();
            mLedBoxes.Add(chkLed1);
            mLedBoxes.Add(chkLed2);
            mLedBoxes.Add(chkLed3);

            mLedPwms = new List<ComboBox>();
            mLedPwms.Add(mLedPwm1);
            mLedPwms.Add(mLedPwm2);
            mLedPwms.Add(mLedPwm3);

            LED_PWM_LIST = new List<VariableObj>();
            KEY_LED_PWM_LIST = new List<string>();
            KEY_LED_PWM_LIST.Add(KEY_LED_PWM_1);
            KEY_LED_PWM_LIST.Add(KEY_LED_PWM_2);
            KEY_LED_PWM_LIST.Add(KEY_LED_PWM_3);

            // Built once per view and shared by the InitData fallback and UpdateVariable.
            mConst_OnOff = CreateConst_OnOff();
        }

        /// <summary>
        /// 設定使用模式為 ON_OFF 顯示或 PWM 顯示
        /// </summary>
        /// <param name="style"></param>
        private void SetStyle(LED_WS2812_Style style) {

            // Returns early when the panels are not assigned yet, which covers a SelectionChanged
            // that fires before they exist.
            if (mLedModePanel_GPIO == null) {
                return;
            }

            // All panels are hidden first, so at most one stays visible; this method never makes
            // the STS panel visible.
            mLedModePanel_GPIO.Visibility = System.Windows.Visibility.Collapsed;
            mLedModePanel_PWM.Visibility = System.Windows.Visibility.Collapsed;
            mLedModePanel_STS.Visibility = System.Windows.Visibility.Collapsed;

            switch (style) {
                case LED_WS2812_Style.ON_OFF:
                    mLedModePanel_GPIO.Visibility = System.Windows.Visibility.Visible;
                    break;
                case LED_WS2812_Style.PWM:
                    mLedModePanel_PWM.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        #region 自訂函式區
        /// <summary>
        /// 初始化 NodeView
        /// </summary>
        protected override void InitNodeView() {
            if (mViewModel == null)
                return;
            InitNodeViewStyle_Module("MW_LEDLight");
        }

        /// <summary>
        /// 傳入邏輯方塊的屬性值內容，進行自訂的資料內容處理(例如顯示於介面內)
        /// </summary>
        /// <param name="isOnlyUpdateValue">是否只更新數值，不更新結構中的值(拖拉物件到Board或解除Board時，為false, 開啟檔案讀取時，為true, 進行模擬時為true)</param>
        public override void InitData(bool isOnlyUpdateValue) {
            base.InitData(isOnlyUpdateValue);    //一定要執行 base.InitData(isOnlyUpdateValue);

            //以下可自訂程式碼
            this.LogicType = LogicBoxType.M_COLOR_LED;
            LED_Value = mLogicBox.GetDataInt(KEY_LED_VALUE, 0);
            // The stored int is cast straight to the enum, so 0 is ON_OFF and 1 is PWM.
            LED_Type = (LED_WS2812_Style)mLogicBox.GetDataInt(KEY_LED_TYPE, 0);

            // -1 marks a box that has no version key; it is upgraded to LED_VERSION and the key is
            // written back, so later loads take the PWM path.
            LED_Version = mLogicBox.GetDataInt(KEY_LED_VERSION, -1);
            if (LED_Version == -1) {
                LED_Version = LED_VERSION;
                mLogicBox.SetDataInt(KEY_LED_VERSION, LED_Version);
            }

            if (LED_Version > 0) {
                // Cleared so that repeated InitData calls keep exactly three entries instead of
                // appending more.
                LED_PWM_LIST.Clear();
                foreach (string keyPwm in KEY_LED_PWM_LIST) {
                    VariableObj param = mLogicBox.GetDataObject<VariableObj>(keyPwm);
                    if (param == null) {
                        param = mConst_OnOff[0];
                    }
                    LED_PWM_LIST.Add(param);
                }
            }

            // The combo items are filled before ShowContent selects values in them.
            UpdateVariable();

            this.ShowContent();
        }

        /// <summary>
        /// 根據下拉選項的內容, 置換為 ON/OFF 顯示
        /// </summary>
        /// <param name="box"></param>
        private void FixComboBoxON_OFF(ComboBox box) {

            // Runs only when the text matched no item: a typed 0 selects the first item and 100
            // the second, and any other text stays as typed.
            if (box.SelectedIndex == -1) {
                int intV = StringUtil.ParseInt32(box.Text, -1);
                if (intV == 0) {
                    box.SelectedIndex = 0;
                } else if (intV == 100) {
                    box.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// 將目前存取的資料, 在版面上呈現
        /// </summary>
        private void ShowContent() {
            // Needs cmbType's items in enum order; setting the index fires
            // cmbType_SelectionChanged, which switches the panel.
            cmbType.SelectedIndex = (int)LED_Type;

            // Example: LED_Value 5 (binary 101) checks LED 1 and LED 3 and leaves LED 2 clear.
            int val = LED_Value;
            for (int i = 0; i < mLedBoxes.Count; i++) {
                mLedBoxes[i].IsChecked = ((val & 0x01) != 0);
                val = val >> 1;
            }

            // A version-0 box keeps its stored mode and cannot switch type.
            if (LED_Version > 0) {
                cmbType.IsEnabled = true;
                for (int i = 0; i < LED_PWM_LIST.Count; i++) {
                    CommonDataObj.CommonSetVarComboBox(LED_PWM_LIST[i], mLedPwms[i]);
                    FixComboBoxON_OFF(mLedPwms[i]);
                }

            } else {
                cmbType.IsEnabled = false;
            }
        }

        /// <summary>
        /// 將目前畫面中的內容,進行資料保留處理
        /// </summary>
        /// <returns></returns>
        public override bool SaveData() {
            bool isSaveSuccess = base.SaveData();
            if (!isSaveSuccess)
                return isSaveSuccess;

            // DoValidation reloads the fields from the controls, and nothing is written unless
            // every check passes.
            isSaveSuccess = DoValidation();
            if (isSaveSuccess) {
                mLogicBox.SetDataInt(KEY_LED_VALUE, LED_Value);
                mLogicBox.SetDataInt(KEY_LED_TYPE, (int)LED_Type);

                if (LED_Version > 0) {
                    mLogicBox.SetDataInt(KEY_LED_VERSION, LED_Version);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_1, LED_PWM_LIST[0]);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_2, LED_PWM_LIST[1]);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_3, LED_PWM_LIST[2]);
                }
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
                int val = cmbType.SelectedIndex;
                LED_Type = (LED_WS2812_Style)val;

                val = 0;
                // Walks from the last box down so the last box ends in the highest bit. Example:
                // LED 3 checked gives 1, LED 2 unchecked shifts it to 10, LED 1 checked gives 101
                // = 5, which ShowContent decodes back.
                for (int i = mLedBoxes.Count - 1; i >= 0; i--) {
                    val = val << 1;
                    if (mLedBoxes[i].IsChecked == true) {
                        val = val | 0x01;
                    }
                }
                LED_Value = val;

                if (LED_Version > 0) {
                    bool isGetValueError = false;

                    // The PWM combos are read only in PWM mode; in ON_OFF mode LED_PWM_LIST keeps
                    // its earlier entries.
                    if (LED_Type == LED_WS2812_Style.PWM) {

                        VariableObj param = null;
                        for (int i = 0; i < mLedPwms.Count; i++) {

                            param = LED_PWM_LIST[i];
                            // isAllowSave is overwritten on each channel, so isGetValueError keeps
                            // a failure from an earlier channel even when a later channel
                            // succeeds.
                            isAllowSave = gDataObj.GetVariableObjFromComboBox(mLedPwms[i], DataTypeEnum.Integer, ref param);
                            if (isAllowSave) {
                                LED_PWM_LIST[i] = param;
                            } else {
                                isGetValueError = true;
                            }
                        }
                    }

                    if (isGetValueError) {
                        isAllowSave = false;
                    }
                }
            }

            return isAllowSave;
        }

        /// <summary>
        /// 負責更新介面之下拉選單之變數內容
        /// </summary>
        public override void UpdateVariable() {

            // The PWM combos and mLedSTSSpeed get integer variables plus the on/off constants.
            if (LED_Version > 0) {
                foreach (ComboBox pwm in mLedPwms) {
                    CommonUpdateIntegerVariableWithConst(pwm, mConst_OnOff);
                }
                CommonUpdateIntegerVariableWithConst(mLedSTSSpeed, mConst_OnOff);
            }
        }

        /// <summary>
        /// 取得 Firmware 運行時會呼叫的正式名稱
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_ProcessName() {
            return "FM_WS2812_LEDRun";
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

            ///@[ModuleNo], @[Pin], @[Value1], @[Value2], @[Value3]
            switch (LED_Type) {

                //數位顯示，依 LED_Value
                case LED_WS2812_Style.ON_OFF:
                    // Example: LED_Value 6 (binary 110) gives 0, 100, 100 for channels 1 to 3.
                    int val = LED_Value;
                    int[] bytes = new int[3];
                    for (int i = 0; i < 3; i++) {
                        if ((val & 0x01) != 0) {
                            bytes[i] = 100;
                        } else {
                            bytes[i] = 0;
                        }
                        val = (val >> 1);
                    }
                    // gFCModule is indexed from zero, so the slot is ModuleID - 1.
                    return string.Format("FM_WS2812_LEDInit(&gFCModule[{0}], {1}, {2}, {3}, {4});", ModuleID - 1, Properties.Settings.Default.PinColorLed, bytes[0], bytes[1], bytes[2]);

                case LED_WS2812_Style.PWM:
                    // Each channel passes its variable or constant as source text.
                    return string.Format("FM_WS2812_LEDInit(&gFCModule[{0}], {1}, {2}, {3}, {4});", ModuleID - 1, Properties.Settings.Default.PinColorLed, GetVariableSourceCode(LED_PWM_LIST[0]), GetVariableSourceCode(LED_PWM_LIST[1]), GetVariableSourceCode(LED_PWM_LIST[2]));

                default:
                    return ";";
            }
        }

        /// <summary>
        /// 取得 Flowchart 形式程式呼叫此模組所應填入的 Code (Paragraph 格式)
        /// </summary>
        /// <returns></returns>
        public override Paragraph GetZenveVo_Source() {
            Paragraph para = new Paragraph();
            // When validation fails, the paragraph holds only an error comment.
            if (!DoValidation()) {
                AddSource_Comment(para, "//Setting Error!");
                return para;
            }

            string[] bytes = new string[3];
            switch (LED_Type) {

                //數位顯示，依 LED_Value
                case LED_WS2812_Style.ON_OFF:
                    // Same bit-to-level mapping as GetZenveVo_Init, written as text.
                    int val = LED_Value;
                    for (int i = 0; i < 3; i++) {
                        if ((val & 0x01) != 0) {
                            bytes[i] = "100";
                        } else {
                            bytes[i] = "0";
                        }
                        val = (val >> 1);
                    }
                    break;

                case LED_WS2812_Style.PWM:
                    for (int i = 0; i < 3; i++) {
                        bytes[i] = GetVariableSourceCode(LED_PWM_LIST[i], true);
                    }
                    break;
                default:
                    break;
            }
            AddSource_Code(para, string.Format("WS2812Led.show({0},{1},{2},{3});", Properties.Settings.Default.PinColorLed, bytes[0], bytes[1], bytes[2]));
            return para;
        }

        /// <summary>
        /// 建立Debug功能的播放指令資料
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDebugPlayCmd() {
            byte[] cmd = null;

            if (DoValidation()) {
                // Byte layout: debug-play command, WS2812 sub-command, module count, pin, then
                // three channel levels.
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                ms.WriteByte(ArduinoProtocol.DBG_PLAY_WS2812_LED);
                ms.WriteByte(1);      //模組數量

                ms.WriteByte((byte)Properties.Settings.Default.PinColorLed);      // RBG LED Pin

                switch (LED_Type) {
                    case LED_WS2812_Style.ON_OFF:
                        int val = LED_Value;
                        int iV = 0;
                        for (int i = 0; i < 3; i++) {
                            if ((val & 0x01) != 0) {
                                iV = 100;
                            } else {
                                iV = 0;
                            }
                            val = (val >> 1);
                            ms.WriteByte((byte)iV);
                        }
                        break;

                    case LED_WS2812_Style.PWM:
                        int bV = 0;
                        for (int i = 0; i < mLedPwms.Count; i++) {
                            // The value is parsed as integer text, and unparsable text gives 0. It
                            // is clamped to 0–100, so 150 is sent as 100 and -5 as 0.
                            bV = StringUtil.ParseInt32(LED_PWM_LIST[i].Value, MIN_PWM_VALUE);
                            if (bV < MIN_PWM_VALUE)
                                bV = MIN_PWM_VALUE;
                            else if (bV > MAX_PWM_VALUE) {
                                bV = MAX_PWM_VALUE;
                            }
                            ms.WriteByte((byte)bV);
                        }
                        break;
                    default:
                        break;
                }

                cmd = ms.ToArray();
            }

            // Returns null when validation fails.
            return cmd;
        }
        #endregion //自訂函式區

        #region Event Handling
        /// <summary>
        /// 監看 cmbType 的選項變化時，呼叫到此函式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // An index of -1 casts to no listed mode, so SetStyle only hides the panels.
            LED_WS2812_Style type = (LED_WS2812_Style)cmbType.SelectedIndex;
            SetStyle(type);
        }

        private void LBView_LED_Loaded(object sender, RoutedEventArgs e) {
            // Selects the first mode once the view has loaded, which also shows its panel.
            if (cmbType.SelectedIndex == -1) {
                cmbType.SelectedIndex = 0;
            }
        }
        #endregion //Event Handling

        public override Paragraph GetZenveVo_PythonSource() {
            // Reuses the flowchart source, so validation and channel values follow the same rules.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
