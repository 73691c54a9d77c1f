/*
 * Edits a block that drives two DC motors. Each motor has its own enable flag, plus direction,
 * speed and duration values that can be constants or integer variables. InitData loads these from
 * the logic box data, fills any missing value with a constant default, and then refreshes and
 * shows the six combo boxes and two check boxes. DoValidation reads the boxes back into the
 * fields. SaveData, GetDebugPlayCmd and the source preview run it first, so they act on what the
 * user currently sees. The block produces three outputs: an FM_DCMotorInit_V2 call, a byte command
 * for debug play, and preview source that sets ENA/ENB speed and IN1–IN4 pin levels for each
 * enabled motor.
 */
#define DEBUG
#define RELEASE

using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.Lang;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_DCMotor_V2.xaml 的交互逻辑
    /// </summary>
    public partial class LBView_DCMotor_V2 : LBViewBase
    {
        #region -- constant --

        /// <summary>
        /// Format version written with the data. Data without a version key is treated as this
        /// version.
        /// </summary>
        public static readonly int DCMOTOR_VERSION = 2;

        public static readonly string KEY_DCMOTOR_VERSION = "LB_DCMOTOR_VERSION";
        public static readonly string KEY_DCMOTOR_SPEED_1 = "LB_DCMOTOR_SPEED_1";
        public static readonly string KEY_DCMOTOR_SPEED_2 = "LB_DCMOTOR_SPEED_2";
        public static readonly string KEY_DCMOTOR_DIRECTION_1 = "LB_DCMOTOR_DIRECTION_1";
        public static readonly string KEY_DCMOTOR_DIRECTION_2 = "LB_DCMOTOR_DIRECTION_2";
        public static readonly string KEY_DCMOTOR_DURATION_1 = "LB_DCMOTOR_DURATION_1";
        public static readonly string KEY_DCMOTOR_DURATION_2 = "LB_DCMOTOR_DURATION_2";
        public static readonly string KEY_DCMOTOR_ENABLE_1 = "LB_DCMOTOR_ENABLE_1";
        public static readonly string KEY_DCMOTOR_ENABLE_2 = "LB_DCMOTOR_ENABLE_2";

        #endregion

        #region -- public  --

        /// <summary>
        /// These are fields rather than properties because DoValidation passes them by ref to
        /// CommonGetIntVariableFromBox.
        /// </summary>
        public VariableObj Direction_1;
        public VariableObj Direction_2;
        public VariableObj Speed_1;
        public VariableObj Speed_2;
        public VariableObj Duration_1;
        public VariableObj Duration_2;

        public int EnableMotor_1 { set; get; }
        public int EnableMotor_2 { set; get; }

        /// <summary>
        /// Starts at the current version, so the UpdateVariable call in the constructor, which runs
        /// before any InitData, already fills the combo boxes.
        /// </summary>
        public int DCMotor_Version = DCMOTOR_VERSION;

        #endregion

        #region -- private  --

        private List<VariableObj> mConst_ClockDirection;
        /// <summary>
        /// Speed and duration defaults are single shared objects. When both motors lack a value,
        /// both fields point to the same instance.
        /// </summary>
        private VariableObj mConst_DefaultSpeed;
        private VariableObj mConst_DefaultDuration;

        #endregion

        #region -- init --

        public LBView_DCMotor_V2()
        {
            InitializeComponent();
            mConst_ClockDirection = CreateConst_ClockDirection();
            mConst_DefaultSpeed = gDataObj.CreateConstVariable_Int("100", 100);
            mConst_DefaultDuration = gDataObj.CreateConstVariable_Int("100", 100);
            UpdateVariable();
        }

        /// <summary>
        /// When the box shows typed text but no list item is selected, text "0" or "1" selects item
        /// 0 or 1, so a constant direction appears as the matching list entry. Any other text, or
        /// text that does not parse (giving -1), leaves the selection unchanged.
        /// </summary>
        private void FixComboBoxMappingConst(ComboBox box) {
            if (box.SelectedIndex == -1) {
                int num = CommUtil.StringUtil.ParseInt32(box.Text, -1);
                if (num == 0)
                    box.SelectedIndex = 0;
                else if (num == 1)
                    box.SelectedIndex = 1;
            }
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null) return;

            InitNodeViewStyle_Module("MW_DCMotor");

            // Both motors start disabled until InitData loads the stored flags.
            EnableMotor1(false);
            EnableMotor2(false);
        }

        #endregion

        #region -- load / save / validation / variable  --

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.M_DC_MOTOR;

            // -1 marks a missing version key. The current version is then assumed and written
            // straight back into the logic box.
            DCMotor_Version = mLogicBox.GetDataInt(KEY_DCMOTOR_VERSION, -1);
            if (DCMotor_Version == -1)
            {
                DCMotor_Version = DCMOTOR_VERSION;
                mLogicBox.SetDataInt(KEY_DCMOTOR_VERSION, DCMotor_Version);
            }
            // Stored values are read only for this version or later. Otherwise the fields keep
            // whatever they hold, and the null checks below supply defaults.
            if (DCMotor_Version >= DCMOTOR_VERSION)
            {
                EnableMotor_1 = mLogicBox.GetDataInt(KEY_DCMOTOR_ENABLE_1, 0);
                EnableMotor_2 = mLogicBox.GetDataInt(KEY_DCMOTOR_ENABLE_2, 0);
                Speed_1 = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_SPEED_1);
                Speed_2 = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_SPEED_2);
                Direction_1 = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_DIRECTION_1);
                Direction_2 = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_DIRECTION_2);
                Duration_1 = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_DURATION_1);
                Duration_2 = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_DURATION_2);
            }
            if (Speed_1 == null)
                Speed_1 = mConst_DefaultSpeed;
            if (Speed_2 == null)
                Speed_2 = mConst_DefaultSpeed;
            // The default direction is the first entry of the clock-direction constants.
            if (Direction_1 == null)
                Direction_1 = mConst_ClockDirection[0];
            if (Direction_2 == null)
                Direction_2 = mConst_ClockDirection[0];
            if (Duration_1 == null)
                Duration_1 = mConst_DefaultDuration;
            if (Duration_2 == null)
                Duration_2 = mConst_DefaultDuration;
            // The combo lists are refilled before ShowContent, so the loaded variables can be
            // selected in them.
            UpdateVariable();
            ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(Direction_1, cmbDirection1);
            // Runs after the box is set, so a constant direction stored as text is mapped onto its
            // list item.
            FixComboBoxMappingConst(cmbDirection1);
            CommonDataObj.CommonSetVarComboBox(Direction_2, cmbDirection2);
            FixComboBoxMappingConst(cmbDirection2);

            CommonDataObj.CommonSetVarComboBox(Speed_1, cmbSpeed1);
            CommonDataObj.CommonSetVarComboBox(Speed_2, cmbSpeed2);
            CommonDataObj.CommonSetVarComboBox(Duration_1, cmbDuration1);
            CommonDataObj.CommonSetVarComboBox(Duration_2, cmbDuration2);

            chkMotor1.IsChecked = EnableMotor_1 == 1;   // 可處理 null
            chkMotor2.IsChecked = EnableMotor_2 == 1;
        }

        public override bool SaveData()
        {
            bool isSuccess = base.SaveData();
            if (!isSuccess) return isSuccess;

            // All eight values are written only when every box validates. Otherwise the stored
            // data stays as it was.
            isSuccess = DoValidation();
            if (isSuccess)
            {
                mLogicBox.SetDataInt(KEY_DCMOTOR_VERSION, DCMotor_Version);
                mLogicBox.SetDataInt(KEY_DCMOTOR_ENABLE_1, EnableMotor_1);
                mLogicBox.SetDataInt(KEY_DCMOTOR_ENABLE_2, EnableMotor_2);
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_SPEED_1, Speed_1);
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_SPEED_2, Speed_2);
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_DIRECTION_1, Direction_1);
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_DIRECTION_2, Direction_2);
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_DURATION_1, Duration_1);
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_DURATION_2, Duration_2);
            }

            return isSuccess;
        }

        protected override bool DoValidation()
        {
            bool isSuccess = base.DoValidation();

            if (isSuccess)
            {
                // The non-short-circuit & makes every box get processed even after one fails, so
                // each valid box still updates its field. Example: a bad speed 1 box still lets
                // the duration boxes refresh Duration_1 and Duration_2, while the result is false.
                isSuccess = CommonGetIntVariableFromBox(cmbDirection1, ref Direction_1)
                    & CommonGetIntVariableFromBox(cmbDirection2, ref Direction_2)
                    & CommonGetIntVariableFromBox(cmbSpeed1, ref Speed_1)
                    & CommonGetIntVariableFromBox(cmbSpeed2, ref Speed_2)
                    & CommonGetIntVariableFromBox(cmbDuration1, ref Duration_1)
                    & CommonGetIntVariableFromBox(cmbDuration2, ref Duration_2);
            }

            return isSuccess;
        }

        public override void UpdateVariable()
        {
            // For older versions the boxes are left unfilled and the check boxes untouched.
            if (DCMotor_Version >= DCMOTOR_VERSION)
            {
                // The direction boxes list the clock-direction constants along with integer
                // variables. The speed and duration boxes list integer variables only.
                CommonUpdateIntegerVariableWithConst(cmbDirection1, mConst_ClockDirection);
                CommonUpdateIntegerVariableWithConst(cmbDirection2, mConst_ClockDirection);
                gDataObj.FillVariableNameInComboBoxWithType(cmbSpeed1, DataTypeEnum.Integer);
                gDataObj.FillVariableNameInComboBoxWithType(cmbSpeed2, DataTypeEnum.Integer);
                gDataObj.FillVariableNameInComboBoxWithType(cmbDuration1, DataTypeEnum.Integer);
                gDataObj.FillVariableNameInComboBoxWithType(cmbDuration2, DataTypeEnum.Integer);

                chkMotor1.IsChecked = EnableMotor_1 == 1;   // 可處理 null
                chkMotor2.IsChecked = EnableMotor_2 == 1;
            }
        }

        #endregion

        #region -- Brivetor Code --

        public override string GetZenveVo_ProcessName()
        {
            return "FM_DCMotorRun_V2";
        }

        public override string GetZenveVo_Init()
        {
            // With no task or module assigned, an empty statement is emitted instead of an init
            // call.
            if (TaskID == 0 || ModuleID == 0)
                return ";";

            // Arguments run module index (ModuleID - 1, zero-based), then enable, direction, speed
            // and duration for motor 1, then the same four for motor 2. Non-constant values fall
            // back to 0 for direction and 100 for speed and duration when no integer value is
            // available.
            return string.Format("FM_DCMotorInit_V2(&gFCModule[{0}], {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8});"
                , ModuleID - 1
                , EnableMotor_1
                , Direction_1.GetCodeVariable_IntType(0)
                , Speed_1.GetCodeVariable_IntType(100)
                , Duration_1.GetCodeVariable_IntType(100)
                , EnableMotor_2
                , Direction_2.GetCodeVariable_IntType(0)
                , Speed_2.GetCodeVariable_IntType(100)
                , Duration_2.GetCodeVariable_IntType(100));
        }

        private void chkMotor1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool isChecked = false;
            // IsChecked is a nullable bool, so an indeterminate state counts as unchecked.
            if (chkMotor1.IsChecked == true)
                isChecked = true;

            EnableMotor1(isChecked);
        }

        /// <summary>
        /// control motor
        /// </summary>
        /// <param name="isEn"></param>
        private void EnableMotor1(bool isEn)
        {
            EnableMotor_1 = (isEn) ? 1 : 0;
        }

        private void EnableMotor2(bool isEn)
        {
            EnableMotor_2 = (isEn) ? 1 : 0;
        }

        private void chkMotor2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool isChecked = false;
            if (chkMotor2.IsChecked == true)
                isChecked = true;

            EnableMotor2(isChecked);
        }

        /// <summary>
        /// Returns null when validation fails. Otherwise it returns 15 bytes: command, sub-command,
        /// version, and then for each motor its enable flag, direction, speed and a two-byte
        /// duration.
        /// </summary>
        public override byte[] GetDebugPlayCmd()
        {
            byte[] result = null;
            int delayMS = 0;

            if (DoValidation())
            {
                MemoryStream ms = new MemoryStream();

                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                ms.WriteByte(ArduinoProtocol.DBG_PLAY_DCMOTOR);
                // Each value is cast to a byte, so only its low 8 bits are sent. A speed of 300,
                // for example, goes out as 44.
                ms.WriteByte((byte)this.DCMotor_Version);
                ms.WriteByte((byte)EnableMotor_1);
                ms.WriteByte((byte)Direction_1.GetIntValue(0));
                ms.WriteByte((byte)Speed_1.GetIntValue(100));
                // The duration is sent high byte first. Example: 300 ms becomes 0x01, 0x2C. Only
                // the low 16 bits survive.
                delayMS = Duration_1.GetIntValue(100);
                ms.WriteByte((byte)(delayMS >> 8));
                ms.WriteByte((byte)delayMS);

                ms.WriteByte((byte)EnableMotor_2);
                ms.WriteByte((byte)Direction_2.GetIntValue(0));
                ms.WriteByte((byte)Speed_2.GetIntValue(100));
                delayMS = Duration_2.GetIntValue(100);
                ms.WriteByte((byte)(delayMS >> 8));
                ms.WriteByte((byte)delayMS);

                result = ms.ToArray();
            }

            return result;
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph p = new Paragraph();

            // On failure the preview holds only an error comment. Disabled motors contribute
            // nothing.
            if (!DoValidation())
            {
                AddSource_Comment(p, "//Setting Error!");
                return p;
            }

            if (EnableMotor_1 == 1)
            {
                AddSource_Comment(p, "//Enable Motor 1");

                // Speed is written to the enable pin as an analog (PWM) value. The direction value
                // is compared at runtime in the generated code, so it can be a variable.
                AddSource_AnalogWrite(p, "ENA", Speed_1.GetCodeVariable_IntType(100, true));

                // Direction 1 drives IN1 LOW and IN2 HIGH. Any other value reverses the two pins.
                p.Inlines.Add(new Run("if (1 == ") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new Run(Direction_1.GetCodeVariable_IntType(0, true)) { Foreground = SOURCE_BRUSH_VALUE });
                p.Inlines.Add(new Run(") {") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new LineBreak());

                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN1", "LOW");
                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN2", "HIGH");

                p.Inlines.Add(new Run("} else {") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new LineBreak());

                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN1", "HIGH");
                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN2", "LOW");
                p.Inlines.Add(new Run("}") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new LineBreak());

                // Holds the motor state for the duration before any code for motor 2 runs. The
                // extra line break separates the two motor sections.
                AddSource_Delay(p, string.Format("{0}", Duration_1.GetCodeVariable_IntType(100, true)));
                p.Inlines.Add(new LineBreak());
            }

            if (EnableMotor_2 == 1)
            {
                AddSource_Comment(p, "//Enable Motor 2");

                // Motor 2 mirrors motor 1, using ENB and the IN3/IN4 pin pair.
                AddSource_AnalogWrite(p, "ENB", Speed_2.GetCodeVariable_IntType(100, true));

                p.Inlines.Add(new Run("if (1 == ") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new Run(Direction_2.GetCodeVariable_IntType(0, true)) { Foreground = SOURCE_BRUSH_VALUE });
                p.Inlines.Add(new Run(") {") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new LineBreak());

                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN3", "LOW");
                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN4", "HIGH");

                p.Inlines.Add(new Run("} else {") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new LineBreak());

                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN3", "HIGH");
                p.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
                AddSource_DigitalWrite(p, "IN4", "LOW");
                p.Inlines.Add(new Run("}") { Foreground = SOURCE_BRUSH_CODE });
                p.Inlines.Add(new LineBreak());

                AddSource_Delay(p, string.Format("{0}", Duration_2.GetCodeVariable_IntType(100, true)));
            }

            return p;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            // The Python preview is the same paragraph with its semicolons removed.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }

        #endregion
    }
}
