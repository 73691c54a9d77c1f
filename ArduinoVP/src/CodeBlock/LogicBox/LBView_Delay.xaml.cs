/*
 * Provides a logic-box node that waits for a count (an integer variable or constant) in a unit
 * picked in cmbUnit. The node is marked as timer-using, and the unit is kept in the inherited
 * TimerUnit. The count and unit are loaded in InitData and written back in SaveData after
 * DoValidation reads them from the controls. Four generators use them: a C init call that binds a
 * task timer list, a debug-play command, an Arduino delay in milliseconds, and a Python time.sleep
 * in seconds. Any unit other than second or minute counts in 10 ms steps.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using CommUtil;
using ArduinoVP.CodeBlock.DataType;
using System.IO;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// 지연기능
    /// </summary>
    public partial class LBView_Delay : LBViewBase
    {
        /// <summary>
        /// 지연시간
        /// </summary>
        public VariableObj Delay { get; set; }

        public static readonly string KEY_DELAY = "LB_DELAY_VALUE";
        public static readonly string KEY_DELAY_UNIT = "LB_DELAY_UNIT";

        /// <summary>
        /// 생성자
        /// </summary>
        public LBView_Delay()
        {
            InitializeComponent();
            UpdateVariable();

            // Marks this node as timer-using. GetZenveVo_Init later reads TimerUnit and TimerIx to
            // pick its task timer.
            IsUsingTimer = true;
        }

        /// <summary>
        /// 화면 초기화
        /// </summary>
        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;

            InitNodeViewStyle_Function("MW_Delay");
        }

        // 노드 데이터 읽기
        public override void InitData(bool isOnlyUpdateValue)
        {
            // 기본값 설정
            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.M_DELAY;

            Delay = mLogicBox.GetDataObject<VariableObj>(KEY_DELAY);
            // A missing unit reads as 0. The enum value is also the cmbUnit index (see ShowContent
            // and DoValidation), so the combo item order must match the enum order.
            TimerUnit = (TimerDelayUnit)mLogicBox.GetDataInt(KEY_DELAY_UNIT, 0);

            ShowContent(); // 데이터를 화면에 보여준다
        }
        // 설정내용을 화면에 보여준다.
        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(Delay, cmbDelay);

            cmbUnit.SelectedIndex = (int)TimerUnit;
        }

        // 데이터 저장
        public override bool SaveData()
        {
            bool isOk = base.SaveData();
            if (!isOk)
                return isOk;

            // 데이터 검증
            isOk = DoValidation();

            if (isOk)
            {
                // 데이터를 저장한다
                mLogicBox.SetDataObject<VariableObj>(KEY_DELAY, Delay);
                // Both the count and the unit are stored only when validation succeeds.
                mLogicBox.SetDataInt(KEY_DELAY_UNIT, (int)TimerUnit);

            }

            // 화면 데이터를 모델에 저장한다.
            return isOk;
        }
        // 입력값을 제대로 입력했는지 검증합니다.
        protected override bool DoValidation()
        {
            bool isOk = base.DoValidation();

            if (isOk)
            {
                VariableObj delay = Delay;
                // Only Integer-type variables are accepted as a delay.
                isOk = gDataObj.GetVariableObjFromComboBox(cmbDelay, DataTypeEnum.Integer, ref delay);
                if (isOk)
                    Delay = delay;

                TimerUnit = (TimerDelayUnit)cmbUnit.SelectedIndex;
            }

            return isOk;
        }

        /// <summary>
        /// 변수명을 다시 세팅해준다.
        /// </summary>
        public override void UpdateVariable()
        {
            // Lists only integer variables, matching the type check in DoValidation.
            gDataObj.FillVariableNameInComboBoxWithType(cmbDelay, DataTypeEnum.Integer);
        }

        // 컴파일해서 C code 소스를 생성한다.

        // Feliz에서 프로세스명
        public override string GetZenveVo_ProcessName()
        {
            return "FM_DelayRun";
        }

        // Feliz에서 초기화하는 소스코드
        public override string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0)
                return string.Format(";");

            // The unit picks which timer list of the task is used. "10ms", "1s" or "1min" becomes
            // the suffix of the pTimerList_ field name.
            string strTimer = "10ms";
            if (TimerUnit == TimerDelayUnit.SECOND)
                strTimer = "1s";
            else if (TimerUnit == TimerDelayUnit.MINUTE)
                strTimer = "1min";

            string strDelay = "10"; // 디폴트값
            // A constant that does not parse falls back to 10. A variable of a non-integer type
            // leaves the default "10".
            if (Delay.IsConst)
                strDelay = string.Format("{0}", StringUtil.ParseInt32(Delay.Value, 10));
            else
            {
                if (Delay.Type == DataTypeEnum.Integer)
                    strDelay = Delay.GetCodeVariable();
            }

            // Example: ModuleID 2, TaskID 1, seconds, TimerIx 0, constant "5" gives
            // FM_DelayInit(&gFCModule[1], &gFCTask[0].pTimerList_1s[0], 5);
            return string.Format("FM_DelayInit(&gFCModule[{0}], &gFCTask[{1}].pTimerList_{2}[{3}], {4});", ModuleID - 1, TaskID - 1, strTimer, TimerIx, strDelay);
        }

        // 디버그로 실행하기 ==========================================================

        public override byte[] GetDebugPlayCmd()
        {
            byte[] cmd = null;

            if (DoValidation())
            {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                ms.WriteByte(ArduinoProtocol.DBG_PLAY_DELAY);
                // The unit is sent as one byte. The value follows as a 16-bit big-endian number:
                // 300 gives 0x01, 0x2C. Only the low 16 bits are sent.
                ms.WriteByte((byte)TimerUnit);

                // A variable delay sends the default 10, because only constants are parsed here.
                int value = 10;
                if (Delay.IsConst)
                    value = StringUtil.ParseInt32(Delay.Value, 10);
                ms.WriteByte((byte)(value >> 8));
                ms.WriteByte((byte)value);

                cmd = ms.ToArray();
            }

            return cmd;
        }


        public override System.Windows.Documents.Paragraph GetZenveVo_Source()
        {
            Paragraph paragraph = new Paragraph();

            if (!DoValidation())
            {
                AddSource_Comment(paragraph, string.Format("//Setting Error!"));
                return paragraph;
            }

            if (Delay.IsConst)
            {
                // Converts the constant to milliseconds, falling back to a count of 1: count*10,
                // times 100 for seconds or 6000 for minutes. Example: "3" minutes gives 3*10*6000
                // = 180000.
                int num = StringUtil.ParseInt32(Delay.Value, 1) * 10;
                if (TimerUnit == TimerDelayUnit.SECOND)
                    num *= 100;
                else if (TimerUnit == TimerDelayUnit.MINUTE)
                    num *= 6000;

                AddSource_Delay(paragraph, num.ToString());
            }
            else if (Delay.Type == DataTypeEnum.Integer)
            {
                string varCodeStr = GetVariableSourceCode(Delay, true);
                // For a variable, the multiplier is appended as C text. For example, a variable in
                // seconds becomes its code followed by *1000.
                if (TimerUnit == TimerDelayUnit.SECOND)
                    varCodeStr += "*1000";
                else if (TimerUnit == TimerDelayUnit.MINUTE)
                    varCodeStr += "*60000";
                else
                    varCodeStr += "*10"; //  1*10

                AddSource_Delay(paragraph, varCodeStr);
            }

            return paragraph;
        }

        public override System.Windows.Documents.Paragraph GetZenveVo_PythonSource()
        {
            Paragraph paragraph = new Paragraph();

            if (!DoValidation())
            {
                AddSource_Comment(paragraph, string.Format("#Setting Error!"));
                return paragraph;
            }

            if (Delay.IsConst)
            {
                double num = StringUtil.ParseInt32(Delay.Value, 1) * 10; // 1 means 10ms
                // Example: "2" seconds gives 2*10*100 = 2000 ms, printed as 2.00 after dividing by
                // 1000.
                if (TimerUnit == TimerDelayUnit.SECOND)
                    num *= 100;
                else if (TimerUnit == TimerDelayUnit.MINUTE)
                    num *= 6000;
                paragraph.Inlines.Add(new Run(string.Format("time.sleep(")) { Foreground = SOURCE_BRUSH_CODE });
                // F2 keeps two decimals, so the smallest step, 1 x10ms, prints as 0.01; the
                // invariant culture writes a decimal point and no grouping.
                paragraph.Inlines.Add(new Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", num / 1000)) { Foreground = SOURCE_BRUSH_VALUE });
                paragraph.Inlines.Add(new Run(string.Format(")")) { Foreground = SOURCE_BRUSH_CODE });
            }
            else if (Delay.Type == DataTypeEnum.Integer)
            {
                string varCodeStr = GetVariableSourceCode(Delay, true);
                // Python multipliers are in seconds: *1 for seconds, *60 for minutes, and *0.01
                // for 10 ms steps.
                if (TimerUnit == TimerDelayUnit.SECOND)
                    varCodeStr += "*1";
                else if (TimerUnit == TimerDelayUnit.MINUTE)
                    varCodeStr += "*60";
                else
                    varCodeStr += "*0.01";

                paragraph.Inlines.Add(new Run(string.Format("time.sleep(")) { Foreground = SOURCE_BRUSH_CODE });
                paragraph.Inlines.Add(new Run(string.Format("{0}", varCodeStr)) { Foreground = SOURCE_BRUSH_VALUE });
                paragraph.Inlines.Add(new Run(string.Format(")")) { Foreground = SOURCE_BRUSH_CODE });
            }
            return paragraph;
        }
    }
}
