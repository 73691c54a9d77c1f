/*
 * Edits and emits a block holding user-written code, tracked by a generated internal name, a
 * display name and the source text. InitData reads the three values from the logic box's string
 * data, the edit button opens one reusable edit window whose save event replaces the source in
 * memory, and SaveData validates and writes the values back under the same keys. Code generation
 * emits an init call that binds the module slot to func_ plus the internal name, and returns the
 * stored source as a paragraph, from which the Python variant is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using CommUtil;
using ArduinoVP.CodeBlock;
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.CodeBlock.View;
using ArduinoVP.Events;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_UserCoding.xaml 的
    /// </summary>
    public partial class LBView_UserCoding : LBViewBase
    {
        /// <summary>
        /// The open edit window, or null when none is open; MEditForm_Closed clears it so the next
        /// click builds a fresh window, and CloseView closes it.
        /// </summary>
        private UserEditCodeForm mEditForm;

        /// <summary>
        /// Keys shared by SaveData and InitData for the three values in the logic box's string
        /// data.
        /// </summary>
        public static readonly string KEY_USERCODE_NAME = "LB_USERCODE_NAME";
        public static readonly string KEY_USERCODE_DISPLAY_NAME = "LB_USERCODE_DISPLAY_NAME";
        public static readonly string KEY_USERCODE_SOURCE = "LB_USERCODE_SOURCE";

        public string UserCodeName { get; set; }
        public string UserCodeDisplayName { get; set; }
        public string UserCodeSource { get; set; }
        
        public LBView_UserCoding()
        {
            InitializeComponent();
            // Starts with a generated name so a box that never stored one still has a usable
            // function name.
            UserCodeName = gDataObj.GetAutoUserCodeName();
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
            {
                return;
            }

            InitNodeViewStyle_Module("LB_UserCode", true, false, false);
        }

        /// <summary> 데이터를 초기화 시킴 </summary>
        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            this.LogicType = LogicBoxType.M_USER_CODE;
            string val = mLogicBox.GetDataString(KEY_USERCODE_NAME);
            // An empty stored name keeps the generated name, so the function name emitted by
            // GetZenveVo_Init is never blank.
            if (!StringUtil.IsStrNull(val))
                UserCodeName = val;

            UserCodeDisplayName = mLogicBox.GetDataString(KEY_USERCODE_DISPLAY_NAME);
            // The codeName text box is where the display name is edited; editButton_Click and
            // DoValidation copy it back into the property.
            codeName.Text = UserCodeDisplayName;
            UserCodeSource = mLogicBox.GetDataString(KEY_USERCODE_SOURCE);
        }

        public override void CloseView()
        {
            if (mEditForm != null)
                mEditForm.Close();
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            if (mEditForm == null)
            {
                mEditForm = new UserEditCodeForm();
                mEditForm.Closed += MEditForm_Closed;
            }               

            // Takes the display name from the text box first so the form shows what the user has
            // typed, not the last saved value.
            UserCodeDisplayName = codeName.Text;
            mEditForm.UserCodeDisplayName = UserCodeDisplayName;
            mEditForm.UserCodeSource = UserCodeSource;
            mEditForm.UserCodeSaveEvent += MEditForm_UserCodeSaveEvent;

            // Centres the window on the edit button: with the button at screen point (500, 300)
            // and a 400 by 200 window, Left is 300 and Top is 200.
            Point pos = mBtnEdit.PointToScreen(new Point(0, 0));
            mEditForm.WindowStartupLocation = WindowStartupLocation.Manual;
            mEditForm.Left = pos.X - mEditForm.Width / 2;
            mEditForm.Top = pos.Y - mEditForm.Height / 2;
            mEditForm.Show();
            // A reused window may have been minimized; restoring it makes Show bring it back into
            // view.
            if (mEditForm.WindowState == WindowState.Minimized)
                mEditForm.WindowState = WindowState.Normal;
        }

        private void MEditForm_UserCodeSaveEvent(object sender, StringEventArgs e)
        {
            // Only updates the in-memory source; it reaches the logic box data when SaveData runs.
            UserCodeSource = e.Message;
        }

        private void MEditForm_Closed(object sender, System.EventArgs e)
        {
            mEditForm = null;
        }

        public override bool SaveData()
        {
            bool bRes = base.SaveData();         
            // If the base save fails, validation is skipped and none of the three values are
            // written.
            if (!bRes)
                return bRes;

            bRes = DoValidation();
            if (bRes)
            {
                mLogicBox.SetDataString(KEY_USERCODE_NAME, UserCodeName);
                mLogicBox.SetDataString(KEY_USERCODE_DISPLAY_NAME, UserCodeDisplayName);
                mLogicBox.SetDataString(KEY_USERCODE_SOURCE, UserCodeSource);
            }

            return bRes;
        }

        protected override bool DoValidation()
        {
            bool bRes = base.DoValidation();
            if (bRes)
            {
                // Refreshes the display name from the text box so SaveData stores what is shown.
                UserCodeDisplayName = codeName.Text;
            }
            return bRes;
        }

        // 자동 생성되는 Brivetor 명령에 대한 처리
        public override string GetZenveVo_ProcessName()
        {
            return "FM_UserCodeRun";
        }

        // 자동 생성되는 Brivetor 명령에 대한 초기화 
        public override string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0)
            {
                // Without a task or module ID, an empty statement is emitted in place of the init
                // call.
                return ";";
            }
            else
            {
                // ModuleID counts from 1 while gFCModule is indexed from 0: ModuleID 3 with name
                // UC1 gives FM_UserCodeInit(&gFCModule[2], func_UC1);.
                return string.Format("FM_UserCodeInit(&gFCModule[{0}], func_{1});", this.ModuleID -1, UserCodeName);
            }
        }

        public override byte[] GetDebugPlayCmd()
        {
            // This block supplies no debug play command.
            return null;
        }

        public override System.Windows.Documents.Paragraph GetZenveVo_Source()
        {
            Paragraph paragraph = new Paragraph();
            // The user's source is inserted as entered, with no checking or rewriting.
            AddSource_Code(paragraph, UserCodeSource);
            return paragraph;
        }

        public override System.Windows.Documents.Paragraph GetZenveVo_PythonSource()
        {
            // The Python source is built from the same paragraph as the C source.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
