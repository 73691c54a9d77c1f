/*
 * Configures an LED module block in one of three modes and turns that setting into stored data,
 * generated code and a debug-play command. InitData reads the stored fields, stamping version 1
 * when none is stored. UpdateVariable then fills the combo boxes and ShowContent selects the
 * stored values in them. DoValidation copies the controls back into the properties, which SaveData
 * and the code and command generators then read. On/off mode keeps the four LEDs as a bit mask in
 * LED_Value, PWM mode keeps one integer variable or constant per LED, and side-to-side mode keeps
 * one speed value.
 */
using ArduinoVP.Lang;
using CommUtil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ArduinoVP.CodeBlock.LogicBox
{
    using DataType;
    /// <summary>
    /// Indicate the status of LEDs
    /// </summary>
    public partial class LBView_LED : LBViewBase
    {
        /// <summary>
        /// The numeric values are used directly: they are cast from cmbType.SelectedIndex, stored
        /// as the KEY_LED_TYPE integer and sent as the mode byte in GetDebugPlayCmd.
        /// </summary>
        public enum LED_Style
        {
            ON_OFF,
            PWM,
            SideToSide
        }

        /// <summary>
        /// Range that debug-play PWM and speed values are clamped to before each is sent as one
        /// byte.
        /// </summary>
        private static readonly int MIN_PWM_VALUE = 0;
        private static readonly int MAX_PWM_VALUE = 100;

        #region [Key]
        /// <summary>
        /// Version stamped on blocks loaded without a KEY_LED_VERSION entry; a version above 0
        /// enables the per-LED PWM and side-to-side settings.
        /// </summary>
        public static readonly int LED_VERSION = 1;
        public static readonly String KEY_LED_VERSION = "LB_LED_VERSION";

        public static readonly String KEY_LED_VALUE = "LB_LEV_VALUE";
        public static readonly String KEY_LED_TYPE = "LB_LEV_TYPE";

        public static readonly String KEY_LED_PWM_1 = "LB_LED_PWM_1";
        public static readonly String KEY_LED_PWM_2 = "LB_LED_PWM_2";
        public static readonly String KEY_LED_PWM_3 = "LB_LED_PWM_3";
        public static readonly String KEY_LED_PWM_4 = "LB_LED_PWM_4";

        public static readonly String KEY_LED_STS_SPEED = "LB_LED_STS_SPEED";
        #endregion

        /// <summary>
        /// Bit mask of the on/off checkboxes, bit 0 for LED1 up to bit 3 for LED4, so 5 means LED1
        /// and LED3 are on.
        /// </summary>
        public int LED_Value { get; set; }
        public LED_Style LED_Type { get; set; }

        public int LED_Version { get; set; }

        /// <summary>
        /// Holds four entries after InitData, one per key in KEY_LED_PWM_LIST, and SaveData and the
        /// generators index 0 to 3 directly.
        /// </summary>
        public List<VariableObj> LED_PWM_LIST { get; set; }
        public List<String> KEY_LED_PWM_LIST { get; set; }

        public VariableObj LED_STS_Speed { get; set; }

        private List<CheckBox> mLedBoxes;
        private List<ComboBox> mLedPwms;
        private List<VariableObj> mConst_OnOff;

        /// <summary>
        /// Values written with analogWrite during the side-to-side sweep; LedLightShift puts entry
        /// 0 on the leading LED and later entries on the LEDs behind it.
        /// </summary>
        private int[] mLightList = new int[] { 0x63, 0x42, 0x21, 0x00 };
        /// <summary>
        /// Current step of the six-step sweep, 0 to 5, advanced by each LedLightShift call.
        /// </summary>
        private int mLightStep = 0;

        /// <summary>
        /// Builds the per-LED lists in LED order, so one index addresses the same LED in the
        /// checkbox, PWM combo and PWM key lists; mConst_OnOff supplies the default for PWM and
        /// speed values that are not stored.
        /// </summary>
        public LBView_LED()
        {
            InitializeComponent();
            mLedBoxes = new List<CheckBox>();
            mLedBoxes.Add(this.chkLed1);
            mLedBoxes.Add(this.chkLed2);
            mLedBoxes.Add(this.chkLed3);
            mLedBoxes.Add(this.chkLed4);
            mLedPwms = new List<ComboBox>();
            this.mLedPwms.Add(this.mLedPwm1);
            this.mLedPwms.Add(this.mLedPwm2);
            this.mLedPwms.Add(this.mLedPwm3);
            this.mLedPwms.Add(this.mLedPwm4);

            LED_PWM_LIST = new List<VariableObj>();

            KEY_LED_PWM_LIST = new List<string>();
            this.KEY_LED_PWM_LIST.Add(KEY_LED_PWM_1);
            this.KEY_LED_PWM_LIST.Add(KEY_LED_PWM_2);
            this.KEY_LED_PWM_LIST.Add(KEY_LED_PWM_3);
            this.KEY_LED_PWM_LIST.Add(KEY_LED_PWM_4);

            this.mConst_OnOff = CreateConst_OnOff();
        }

        private void SetStyle(LED_Style style)
        {
            // Does nothing while the mode panels have not been created yet.
            if (mLedModePanel_GPIO == null) return;

            // All three panels are hidden first so at most one is visible; a value outside the
            // enum leaves all of them hidden.
            this.mLedModePanel_GPIO.Visibility = System.Windows.Visibility.Collapsed;
            this.mLedModePanel_PWM.Visibility = System.Windows.Visibility.Collapsed;
            this.mLedModePanel_STS.Visibility = System.Windows.Visibility.Collapsed;

            switch (style)
            {
                case LED_Style.ON_OFF:
                    this.mLedModePanel_GPIO.Visibility = System.Windows.Visibility.Visible;
                    break;

                case LED_Style.PWM:
                    this.mLedModePanel_PWM.Visibility = System.Windows.Visibility.Visible;
                    break;

                case LED_Style.SideToSide:
                    this.mLedModePanel_STS.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        protected override void InitNodeView()
        {
            if (this.mViewModel == null) return;

            InitNodeViewStyle_Module("MW_LEDLight");
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            VariableObj newObj = null;

            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.M_LED;
            LED_Value = mLogicBox.GetDataInt(KEY_LED_VALUE, 0);
            LED_Type = (LED_Style)mLogicBox.GetDataInt(KEY_LED_TYPE, 0);
            // -1 marks a block saved without a version key; it is upgraded to LED_VERSION and the
            // stamp written back, so the version-0 paths run only when a stored version of 0 or
            // less is read.
            LED_Version = mLogicBox.GetDataInt(KEY_LED_VERSION, -1);
            if (LED_Version == -1)
            {
                LED_Version = LED_VERSION;
                mLogicBox.SetDataInt(KEY_LED_VERSION, this.LED_Version);
            }

            #region [v1.Version]
            if (LED_Version > 0)
            {// Read Ver.1 Datas from LogicBox
                LED_PWM_LIST.Clear();
                foreach (String key in KEY_LED_PWM_LIST)
                {
                    newObj = mLogicBox.GetDataObject<VariableObj>(key);
                    // A missing PWM entry falls back to the first on/off constant, which keeps the
                    // list at four entries.
                    if (newObj == null) newObj = this.mConst_OnOff[0];
                    LED_PWM_LIST.Add(newObj);
                }

                newObj = mLogicBox.GetDataObject<VariableObj>(KEY_LED_STS_SPEED);
                if (newObj == null) newObj = mConst_OnOff[0];
                LED_STS_Speed = newObj;
            }
            #endregion

            // The combo items must be refilled before ShowContent selects the stored values in
            // them.
            UpdateVariable();
            ShowContent();
        }

        private void FixComboBoxON_OFF(ComboBox box)
        {
            // When the value shown matches no item, text 0 selects the first entry and text 100
            // the second; any other text is left as it is.
            if (box.SelectedIndex == -1)
            {
                int val = StringUtil.ParseInt32(box.Text, -1);
                if (val == 0)
                {
                    box.SelectedIndex = 0;
                }
                else if (val == 100)
                {
                    box.SelectedIndex = 1;
                }
            }
        }

        private void ShowContent()
        {
            #region [Ver_0]
            this.cmbType.SelectedIndex = (int)this.LED_Type;
            int val = this.LED_Value;
            // Unpacks the mask low bit first; for example 5 (binary 0101) checks LED1 and LED3 and
            // clears LED2 and LED4.
            for (int i = 0; i < mLedBoxes.Count; i++)
            {
                mLedBoxes[i].IsChecked = ((val & 0x01)!=0);
                val >>= 1;
            }
            #endregion

            #region [v1.01 - v1.x]
            if (this.LED_Version > 0)
            {
                this.cmbType.IsEnabled = true;
                for (int i = 0; i < LED_PWM_LIST.Count; i++)
                {
                    CommonDataObj.CommonSetVarComboBox(LED_PWM_LIST[i], mLedPwms[i]);
                    FixComboBoxON_OFF(mLedPwms[i]);
                }

                CommonDataObj.CommonSetVarComboBox(LED_STS_Speed, this.mLedSTSSpeed);
                FixComboBoxON_OFF(mLedSTSSpeed);
            }
            else
            {// Default, Update Data via [SaveData]
                // Version-0 blocks cannot change mode, and their PWM and speed values are neither
                // read nor written.
                this.cmbType.IsEnabled = false;
            }
            #endregion
        }

        public override bool SaveData()
        {
            bool isOK = base.SaveData();
            if (!isOK) return isOK;

            isOK = DoValidation();
            if (isOK)
            {
                mLogicBox.SetDataInt(KEY_LED_VALUE, LED_Value);
                mLogicBox.SetDataInt(KEY_LED_TYPE, (int)LED_Type);

                // Save Ver.1 data 
                if (this.LED_Version > 0)
                {
                    this.mLogicBox.SetDataInt(KEY_LED_VERSION, this.LED_Version);
                    // Indexes 0 to 3 directly, relying on the four entries InitData adds for
                    // versions above 0.
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_1, LED_PWM_LIST[0]);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_2, LED_PWM_LIST[1]);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_3, LED_PWM_LIST[2]);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_PWM_4, LED_PWM_LIST[3]);
                    mLogicBox.SetDataObject<VariableObj>(KEY_LED_STS_SPEED, LED_STS_Speed);
                }
            }

            return isOK;
        }

        protected override bool DoValidation()
        {
            bool isOK = base.DoValidation();
            VariableObj theObj = null;

            if (isOK)
            {// Version 0
                // The mode is read from the combo even for version-0 blocks, where the disabled
                // combo still shows the stored mode.
                this.LED_Type = (LED_Style)cmbType.SelectedIndex;

                int val = 0;
                // Packs from LED4 down so LED1 lands in bit 0, the inverse of ShowContent: with
                // LED1 and LED3 checked the value goes 0, 1, 2, 5.
                for (int i = mLedBoxes.Count - 1; i >= 0; i--)
                {
                    val <<= 1;
                    if (mLedBoxes[i].IsChecked == true) val |= 0x01;
                }

                LED_Value = val;

                #region [v1.Version]
                if (LED_Version > 0)
                {
                    bool isReject = false;

                    // Only the controls of the selected mode are validated, so an invalid PWM
                    // entry does not block saving in side-to-side mode.
                    if (LED_Type == LED_Style.PWM)
                    {
                        // All four combos are processed even after a failure; isOK reflects only
                        // the last one, so isReject records any earlier rejection.
                        for (int i = 0; i < mLedPwms.Count; i++)
                        {
                            theObj = LED_PWM_LIST[i];
                            isOK = gDataObj.GetVariableObjFromComboBox(
                                mLedPwms[i], 
                                DataTypeEnum.Integer, 
                                ref theObj);

                            if (isOK)
                            {
                                LED_PWM_LIST[i] = theObj;
                            }
                            else
                            {
                                isReject = true;
                            }
                        }
                    }
                    else if (LED_Type == LED_Style.SideToSide)
                    {
                        // On failure the previous speed value is kept and isOK stays false.
                        theObj = LED_STS_Speed;
                        isOK = gDataObj.GetVariableObjFromComboBox(
                            mLedSTSSpeed, 
                            DataTypeEnum.Integer,
                            ref theObj);

                        if (isOK)
                        {
                            LED_STS_Speed = theObj;
                        }
                    }

                    if (isReject) isOK = false;
                }
                #endregion
            }

            return isOK;
        }

        public override void UpdateVariable()
        {
            #region [v1.Version]
            if (this.LED_Version > 0)
            { // Update PWM combox
                foreach (ComboBox item in this.mLedPwms)
                {
                    this.CommonUpdateIntegerVariableWithConst(item, mConst_OnOff);
                }

                this.CommonUpdateIntegerVariableWithConst(mLedSTSSpeed, mConst_OnOff);
            }
            #endregion
        }

        public override String GetZenveVo_ProcessName()
        {
            return "FM_LEDRun";
        }

        public override String GetZenveVo_Init()
        {
            // An unassigned task or module yields an empty statement; ModuleID counts from 1, so
            // ModuleID - 1 indexes gFCModule.
            if ((TaskID == 0) || (ModuleID == 0)) return ";";

            int dumVal = 0;

            if (LED_Version <= 0)
            {// Version 0.xx
                // The legacy call passes a fixed 0 and the on/off bit mask.
                return String.Format("FM_LEDInit(&gFCModule[{0}], {1}, {2});", ModuleID - 1, dumVal, LED_Value);
            }
            else
            {// Version 1.01 +

                switch (LED_Type)
                {
                    case LBView_LED.LED_Style.PWM:
                        return String.Format("FM_LEDInit_V1_Pwm(&gFCModule[{0}], {1}, {2}, {3}, {4});",
                            ModuleID - 1,
                            LBViewBase.GetVariableSourceCode(LED_PWM_LIST[0]),
                            LBViewBase.GetVariableSourceCode(LED_PWM_LIST[1]),
                            LBViewBase.GetVariableSourceCode(LED_PWM_LIST[2]),
                            LBViewBase.GetVariableSourceCode(LED_PWM_LIST[3]));

                    case LBView_LED.LED_Style.SideToSide:
                        return String.Format("FM_LEDInit_V1_Sts(&gFCModule[{0}], {1});",
                            ModuleID - 1,
                            LBViewBase.GetVariableSourceCode(LED_STS_Speed)
                            );
                    default:
                        // On/off mode in version 1 uses the same legacy call as version 0.
                        return String.Format("FM_LEDInit(&gFCModule[{0}], {1}, {2});", ModuleID - 1, dumVal, LED_Value);
                }
            }
        }

        /// <summary>
        /// Fills lights for the current step and advances it: steps 0 to 2 put table entry 0 on LED
        /// index 1, 2 and 3 with later entries trailing toward index 0, and steps 3 to 5 put it on
        /// index 2, 1 and 0 with entries trailing toward index 3. For example, step 0 yields
        /// entry1, entry0, 0, 0 and step 4 yields 0, entry0, entry1, entry2; after step 5 it wraps
        /// to 0.
        /// </summary>
        private void LedLightShift(int[] lights)
        {
            int step = 0;
            for (int i = 0; i < lights.Length; i++)
            {
                lights[i] = 0;
            }

            if (mLightStep < 3)
            {
                for (int i = mLightStep + 1; i >= 0; i--)
                {
                    lights[i] = mLightList[step++];
                }
            }
            else if (mLightStep < 6)
            {
                for (int i = 5 - mLightStep; i < 4; i++)
                {
                    lights[i] = mLightList[step++];
                }
            }

            mLightStep++;
            if (mLightStep >= 6)
            {
                mLightStep = 0;
            }
        }
        /// <summary>
        /// Restarts the sweep at step 0 so each generated sequence begins from the same step.
        /// </summary>
        private void ResetLightList()
        {
            mLightStep = 0;
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph item = new Paragraph();

            // Validation refreshes the properties from the controls before any code is written.
            if (!DoValidation())
            {
                AddSource_Comment(item, "//Setting Error!");
                return item;
            }

            switch (LED_Type)
            {
                case LBView_LED.LED_Style.PWM:
                    for (int i = 0; i < 4; i++)
                    {
                        AddSource_AnalogWrite(item, String.Format("LED{0}", i + 1), GetVariableSourceCode(LED_PWM_LIST[i], true));
                    }
                    break;

                case LBView_LED.LED_Style.SideToSide:
                    String enSpd = LBViewBase.GetVariableSourceCode(LED_STS_Speed);
                    // Only the literal constant 0 switches all LEDs off; a variable speed still
                    // produces the sweep.
                    if ("0".Equals(enSpd))
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            AddSource_DigitalWrite(item, String.Format("LED{0}", i + 1), "LOW");
                        }
                    }
                    else
                    {
                        int[] lights = new int[4];
                        ResetLightList();
                        // The six sweep steps are unrolled into straight-line code, each writing
                        // the values from LedLightShift and then delaying 101 minus the speed, so
                        // speed 100 gives 1 and speed 1 gives 100.
                        for (int i = 0; i < 6; i++)
                        {
                            AddSource_Comment(item, String.Format("//Step {0}", i + 1));
                            LedLightShift(lights);
                            for (int j = 0; j < 4; j++)
                            {
                                AddSource_AnalogWrite(item, String.Format("LED{0}", j + 1), lights[j].ToString()); 
                            }

                            AddSource_Delay(item, String.Format("101 - {0}", GetVariableSourceCode(LED_STS_Speed, true)));

                        }
                    }
                break;

                default:
                    for (int i = 0; i < 4; i++)
                    {
                        // Reads the checkboxes directly; after DoValidation they match the bits of
                        // LED_Value.
                        AddSource_DigitalWrite(item, String.Format("LED{0}", i + 1), this.mLedBoxes[i].IsChecked == true ? "HIGH" : "LOW");  
                    }
                break;
            }

            return item;
        }

        /// <summary>
        /// Returns null when validation fails; otherwise the command byte, the LED sub-command, the
        /// mode byte and a mode-specific payload: one mask byte for on/off, four bytes for PWM or
        /// one speed byte for side-to-side.
        /// </summary>
        public override byte[] GetDebugPlayCmd()
        {
            byte[] bytes = null;
            MemoryStream memStream = null;

            if (DoValidation())
            {
                memStream = new System.IO.MemoryStream();
                memStream.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                memStream.WriteByte(ArduinoProtocol.DBG_PLAY_LED);

                memStream.WriteByte((byte)this.LED_Type);

                switch (this.LED_Type)
                {
                    case LED_Style.ON_OFF:
                        memStream.WriteByte((byte)LED_Value);
                        break;

                    case LED_Style.PWM:

                        int val = 0;
                        for (int i = 0; i < mLedPwms.Count; i++)
                        {
                            // The value is clamped to 0..100 before it is cut to a byte, so a parsed
                            // 300 sends 100. Values that are not constant numbers send 0.
                            val = StringUtil.ParseInt32(LED_PWM_LIST[i].Value, MIN_PWM_VALUE);

                            if (val < MIN_PWM_VALUE) val = MIN_PWM_VALUE;
                            else if (val > MAX_PWM_VALUE) val = MAX_PWM_VALUE;

                            memStream.WriteByte((byte)val);
                        }
                        break;

                    case LED_Style.SideToSide:
                        int tmpVal = 0;
                        tmpVal = StringUtil.ParseInt32(LED_STS_Speed.Value, MIN_PWM_VALUE);

                        if (tmpVal < MIN_PWM_VALUE) tmpVal = MIN_PWM_VALUE;
                        else if (tmpVal > MAX_PWM_VALUE) tmpVal = MAX_PWM_VALUE;

                        memStream.WriteByte((byte)tmpVal);

                        break;
                }
                bytes = memStream.ToArray();
            }
            return bytes;
        }

        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection the index -1 casts to a value outside the enum, so SetStyle hides
            // every panel.
            LED_Style style = (LED_Style)this.cmbType.SelectedIndex;
            SetStyle(style);
        }

        private void LBView_LED_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first mode when nothing is selected, so a mode panel is shown.
            if (this.cmbType.SelectedIndex == -1)
            {
                this.cmbType.SelectedIndex = 0;
            }
        }

        #region [Python Source]

        #endregion
        public override Paragraph GetZenveVo_PythonSource()
        {
            // The Python form is the source from GetZenveVo_Source passed through
            // AddPythonSource_RemoveSemicolon.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
