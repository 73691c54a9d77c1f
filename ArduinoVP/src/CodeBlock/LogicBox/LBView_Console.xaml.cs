/*
 * Provides a logic-box node that prints a value to the console, chosen in cmbOutData as a variable
 * or constant, plus a new-line checkbox. InitData loads both from the node's logic box and shows
 * them. SaveData runs DoValidation, which reads the controls back into Data and IsNewLine, and
 * then stores them. The same two fields feed four generators: a C init call, a debug-play byte
 * command, an Arduino serial-write listing and a Python print listing. The generators that call
 * DoValidation refresh the fields from the controls before using them.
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
    /// 콘솔 제어
    /// </summary>
    public partial class LBView_Console : LBViewBase
    {
        /// <summary>
        /// 데이터 디폴트 이름값
        /// </summary>
        public VariableObj Data { get; set; }

        /// <summary>
        /// InitData and SaveData must use these same key strings, or stored values are not found
        /// again.
        /// </summary>
        public static readonly string KEY_DATA = "LB_CONSOL_DATA";
        public static readonly string KEY_NEW_LINE = "LB_CONSOL_NEW_LINE";
        public bool IsNewLine = false;

        /// <summary>
        /// 생성자
        /// </summary>
        public LBView_Console()
        {
            InitializeComponent();
            // Fills cmbOutData with the current variable names so that ShowContent has entries to
            // select from.
            UpdateVariable();
        }

        /// <summary>
        /// 화면 초기화
        /// </summary>
        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;

            InitNodeViewStyle_Module("MW_Console");
        }

        // 노드 데이터 읽기
        public override void InitData(bool isOnlyUpdateValue)
        {
            // 기본값 설정
            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.M_CONSOLE;

            Data = mLogicBox.GetDataObject<VariableObj>(KEY_DATA);
            // These two reads are independent, so a node saved without a valid Data can still have
            // its new-line flag restored.
            IsNewLine = mLogicBox.GetDataObject<bool>(KEY_NEW_LINE);

            ShowContent(); // 데이터를 화면에 보여준다
        }

        // 설정내용을 화면에 보여준다.
        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(Data, cmbOutData);
            chkNewLine.IsChecked = IsNewLine;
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
                mLogicBox.SetDataObject<VariableObj>(KEY_DATA, Data);
            }

            // Unlike Data, which is stored only after a successful validation, the new-line flag
            // is stored even when validation fails.
            mLogicBox.SetDataObject<bool>(KEY_NEW_LINE, IsNewLine);

            // 화면 데이터를 모델에 저장한다.
            return isOk;
        }

        // 입력값을 제대로 입력했는지 검증합니다.
        protected override bool DoValidation()
        {
            bool isOk = base.DoValidation();

            if (isOk)
            {
                VariableObj data = Data;
                // DataTypeEnum.All lets any variable type through. Data is replaced only when the
                // read succeeds, so a failed read keeps the previous value.
                isOk = gDataObj.GetVariableObjFromComboBox(cmbOutData, DataTypeEnum.All, ref data);
                if (isOk)
                    Data = data;

                // IsChecked is a nullable bool, so both null and false give false here.
                IsNewLine = chkNewLine.IsChecked == true;
            }

            return isOk;
        }

        /// <summary>
        /// 변수명을 다시 세팅해준다.
        /// </summary>
        public override void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBox(cmbOutData);
        }

        // 컴파일해서 C code 소스를 생성한다.

        // Feliz에서 프로세스명
        public override string GetZenveVo_ProcessName()
        {
            return "FM_ConsoleRun";
        }

        // Feliz에서 초기화 하는 소스코드
        public override string GetZenveVo_Init()
        {
            // Without both a task and a module, the node produces only an empty C statement.
            if (TaskID == 0 || ModuleID == 0)
                return string.Format(";");

            string strData = ";";
            string strVarIx = "0";
            string strNewLine = "0";
            // A constant longer than 32 characters is cut to its first 32, and Data.Value itself
            // is shortened. For example, a 40-character text keeps 32. The text is then C-escaped
            // and quoted.
            if (Data.IsConst)
            {
                if (!StringUtil.IsStrNull(Data.Value))
                {
                    if (Data.Value.Length > 32)
                    {
                        Data.Value = Data.Value.Substring(0, 32);
                    }
                    strData = string.Format("\"{0}\"", VariableObj.EscapeCText(Data.Value));
                }
            }
            else if (Data.Type == DataTypeEnum.Integer)
            {
                strData = "NULL";
                strVarIx = Data.GetCodeVariable();
            }
            else
            {
                strData = Data.GetCodeVariable();
            }

            if (IsNewLine)
                strNewLine = "1";

            // ModuleID is 1-based, so it is lowered by one for the array. Example: ModuleID 3,
            // constant "Hi", new line on gives FM_ConsoleInit(&gFCModule[2], "Hi", 0, 1);
            return string.Format("FM_ConsoleInit(&gFCModule[{0}], {1}, {2}, {3});", ModuleID - 1, strData, strVarIx, strNewLine);
        }

        // 디버그로 실행하기 ==========================================================

        public override byte[] GetDebugPlayCmd()
        {
            // Stays null when validation fails, so callers get no command.
            byte[] cmd = null;
            MemoryStream ms = null;

            if (DoValidation())
            {
                ms = new MemoryStream();
                // Layout: command byte, console sub-command, new-line flag (1 or 0), then the text
                // bytes with no length prefix.
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
                ms.WriteByte(ArduinoProtocol.DBG_PLAY_CONSOLE);
                if (IsNewLine)
                    ms.WriteByte(1);
                else
                    ms.WriteByte(0);

                string str = Data.GetCodeVariableOrConst();
                // Encoding.ASCII turns each non-ASCII character into '?'. Only the first 120 bytes
                // are written.
                byte[] buf = System.Text.Encoding.ASCII.GetBytes(str);
                int len = buf.Length;
                if (len > 120)
                    len = 120;
                ms.Write(buf, 0, len);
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

            if (Data.IsConst)
            {
                // A constant is written as an escaped C string literal, and a variable by its
                // name. The new line is a separate serial write.
                AddSource_SerialWrite(paragraph, string.Format("\"{0}\"", VariableObj.EscapeCText(Data.Value)));
            }
            else
            {
                AddSource_SerialWrite(paragraph, Data.Name);
            }

            if (IsNewLine)
            {
                AddSource_SerialWrite(paragraph, "\"\\n\"");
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

            // The first line is print( with the quoted constant or the variable name, then ). A
            // second print line follows only when IsNewLine is set.
            paragraph.Inlines.Add(new Run(string.Format("print(")) { Foreground = SOURCE_BRUSH_CODE });

            if (Data.IsConst)
            {
                paragraph.Inlines.Add(new Run(string.Format("\"")) { Foreground = SOURCE_BRUSH_VALUE });
                paragraph.Inlines.Add(new Run(string.Format("{0}", Data.Value)) { Foreground = SOURCE_BRUSH_VALUE });
                paragraph.Inlines.Add(new Run(string.Format("\"")) { Foreground = SOURCE_BRUSH_VALUE });
            }
            else
            {
                paragraph.Inlines.Add(new Run(string.Format("{0}", Data.Name)) { Foreground = SOURCE_BRUSH_VALUE });
            }

            paragraph.Inlines.Add(new Run(string.Format(")")) { Foreground = SOURCE_BRUSH_CODE });

            paragraph.Inlines.Add(new LineBreak());

            // 줄바꿈 하기
            if (IsNewLine)
            {
                paragraph.Inlines.Add(new Run(string.Format("print(")) { Foreground = SOURCE_BRUSH_CODE });
                paragraph.Inlines.Add(new Run(string.Format("\"\\n\"")) { Foreground = SOURCE_BRUSH_VALUE });
                paragraph.Inlines.Add(new Run(string.Format(")")) { Foreground = SOURCE_BRUSH_CODE });
            }

            return paragraph;
        }
    }
}
