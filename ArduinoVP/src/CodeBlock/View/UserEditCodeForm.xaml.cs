/*
 * Edits a piece of user C code, either main-loop code or variable code as chosen by CodeType, and
 * saves it only after the Arduino IDE compiles it. Save writes the text into a sketch file, runs
 * arduino_debug.exe --verify on it and returns at once. When the compiler exits, a success copies
 * the text into UserCodeSource, raises UserCodeSaveEvent and closes the window; a failure shows
 * the collected compiler errors. A settings dialog opens over the settings button and is closed
 * together with this window.
 */
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using ArduinoVP.Events;
using System.Diagnostics;
using System.IO;
using System;
using System.Text;

namespace ArduinoVP.CodeBlock.View
{
    public partial class UserEditCodeForm : Window
    {
        /// <summary>
        /// Values for CodeType; any value other than CODE_TYPE_VARIABLE is handled as main-loop
        /// code.
        /// </summary>
        public static readonly int CODE_TYPE_MAIN_LOOP = 1;
        public static readonly int CODE_TYPE_VARIABLE = 2;
        UserCodeSettingForm mUserSettingForm;
        /// <summary>
        /// Shared by all instances and read for the brushes, the build directory and the stored
        /// variable code.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public delegate void MyInvoke();
        public delegate void StringArgReturningVoidDelegate(Paragraph paragraph);

        public string UserCodeDisplayName {get;set;}
        public string UserCodeSource{ get; set; }
        public int CodeType = CODE_TYPE_MAIN_LOOP;
        public event EventHandler<StringEventArgs> UserCodeSaveEvent;

        /// <summary>
        /// Filled from the compiler's stderr on the reader thread and shown when verification
        /// fails.
        /// </summary>
        private StringBuilder mVerifyErrMsg = new StringBuilder();

        public UserEditCodeForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (CodeType == CODE_TYPE_VARIABLE)
            {
                Title = FindResource("MW_UserCodeVariable") as string;
                this.Background = gDataObj.Brush_Variable;
            }
            else
            {
                Title = FindResource("LB_UserCode") as string;
                this.Background = gDataObj.Brush_Module;
            }

            UpdateCode();
        }

        public void UpdateCode()
        {
            mTxtBox.Clear();
            if (!CommUtil.StringUtil.IsStrNull(UserCodeDisplayName))
            {
                // A set display name replaces the title chosen by type in Window_Loaded.
                Title = UserCodeDisplayName;
            }
            if (!CommUtil.StringUtil.IsStrNull(UserCodeSource))
            {
                mTxtBox.AppendText(UserCodeSource);
            }   
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Only marshals the call: when invoked off the UI thread, it re-invokes itself on the
        /// dispatcher thread with the same paragraph.
        /// </summary>
        public void ShowCCode(Paragraph paragraph)
        {
            // not the process thread = debug thread
            if (mTxtBox.Dispatcher.Thread != Thread.CurrentThread)
            {
                StringArgReturningVoidDelegate d = new StringArgReturningVoidDelegate(ShowCCode);
                mTxtBox.Dispatcher.Invoke(d, new object[] { paragraph });
            }
        }

        private Boolean verifyUserCode(String code)
        {
            Boolean verifyRslt = false;
            // Path to the IDE's console build; if that file is absent, nothing is written or run.
            String arduinoDebugPath = Properties.Settings.Default.ArduinoIDEPath+"\\arduino_debug.exe";

            if (File.Exists(arduinoDebugPath))
            {
                try
                {
                    String filePath = CommonDataObj.BUILD_DIR + "\\usercode\\usercode.ino";
                    CommUtil.IOUtil.CreateDirector(filePath, false);

                    StreamWriter swf = new StreamWriter(new FileStream(filePath, FileMode.Create));

                    // variable or code block
                    if (CodeType == CODE_TYPE_VARIABLE)
                    {
                        swf.WriteLine(Properties.Settings.Default.UserCodeHeader);
                        swf.WriteLine(code);
                        // A sketch needs loop(), so one is added that calls setup(); setup()
                        // itself must come from the header or from the user's variable code.
                        swf.WriteLine("\r\nvoid loop() {setup();}");
                    }
                    else
                    {
                        // Main-loop code is compiled after the stored variable code so its globals
                        // are declared. When there is none, a stub setup() stands in.
                        if (!CommUtil.StringUtil.IsStrNull(gDataObj.mUserCode_VariableSrc))
                        {
                            swf.WriteLine(gDataObj.mUserCode_VariableSrc);
                        }
                        else
                        {
                            swf.WriteLine("void setup() { ; }");
                        }
                        swf.WriteLine(Properties.Settings.Default.UserCodeHeader);
                        swf.WriteLine("void loop() {");
                        swf.WriteLine(code);
                        swf.WriteLine("}");
                    }

                    swf.Close();

                    // Cleared before the compiler starts so messages from an earlier save don't
                    // mix in.
                    mVerifyErrMsg.Clear();

                    ProcessStartInfo psi = new ProcessStartInfo(arduinoDebugPath);
                    psi.Arguments = "--verify \"" + CommonDataObj.BUILD_DIR + "\\usercode\\usercode.ino\"";
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;
                    psi.WorkingDirectory = Properties.Settings.Default.ArduinoIDEPath;
                    psi.RedirectStandardError = true;
                    psi.RedirectStandardOutput = true;

                    Process p = Process.Start(psi);
                    // Exited is raised only when EnableRaisingEvents is set. Output is read
                    // asynchronously, so this method returns before the compile ends, and the
                    // outcome arrives through P_Exited instead of verifyRslt.
                    p.EnableRaisingEvents = true;
                    p.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
                    p.ErrorDataReceived += new DataReceivedEventHandler(P_ErrorDataReceived);
                    p.Exited += new EventHandler(P_Exited);
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine(); 
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error! -->" + ex.Message);
                }
            }

            return verifyRslt;
        }

        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null line marks the end of the stream.
            if (e.Data == null)        
                return;

            // Keeps only lines that look like compiler messages. Log lines that start with DEBUG,
            // TRACE, INFO or ERROR, or contain " INFO " or " WARN " after their first character,
            // are dropped, so "usercode.ino:3: error: ..." is kept.
            if (!e.Data.StartsWith("DEBUG", StringComparison.OrdinalIgnoreCase) && !e.Data.StartsWith("TRACE", StringComparison.OrdinalIgnoreCase) && !e.Data.StartsWith("INFO", StringComparison.OrdinalIgnoreCase)
                && !e.Data.StartsWith("ERROR", StringComparison.OrdinalIgnoreCase) && e.Data.IndexOf(" INFO ") <= 0 && e.Data.IndexOf(" WARN ") <= 0)
            {
                mVerifyErrMsg.AppendLine(e.Data);
            }
        }

        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private void P_Exited(object sender, EventArgs e)
        {
            Process p = sender as Process;
            if (p == null)
                return;
            // Waits until the redirected output is read to its end, so the error text is whole.
            p.WaitForExit();


            if (p.ExitCode == 0)
            {
                // Exited runs off the UI thread, so reading the text box, raising the event and
                // closing the window go through the dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        UserCodeSource = mTxtBox.Text;
                        if (UserCodeSaveEvent != null)
                        {
                            UserCodeSaveEvent(this, new StringEventArgs(UserCodeSource));
                        }
                        Close();
                    }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Windows.Forms.MessageBox.Show("Error! -->" + mVerifyErrMsg.ToString());
                    }));
            }
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            // already created
            if (mUserSettingForm != null && mUserSettingForm.IsLoaded)
            {
                mUserSettingForm.WindowState = WindowState.Normal;
                mUserSettingForm.Focus();
                return;
            }

            mUserSettingForm = new UserCodeSettingForm();
            mUserSettingForm.WindowStyle = WindowStyle.ToolWindow;

            // position
			Point p = btn_setting.PointToScreen(new Point(btn_setting.Width/2, 0));
            mUserSettingForm.WindowStartupLocation = WindowStartupLocation.Manual;
            mUserSettingForm.Left = p.X - (mUserSettingForm.Width / 2);
            mUserSettingForm.Top =  p.Y - (mUserSettingForm.Height / 2);

            // show         
            mUserSettingForm.ShowDialog();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // Empty text clears the saved source without compiling and without raising the save
            // event.
            if (CommUtil.StringUtil.IsStrNull(mTxtBox.Text))
            {
                UserCodeSource = "";
                return;
            }
            // The return value is ignored; saving happens in P_Exited once the compile succeeds.
            verifyUserCode(mTxtBox.Text);
        }

        private void btn_clear_Click(object sender, RoutedEventArgs e)
        {
            mTxtBox.Clear();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!(mUserSettingForm == null))
            {
                // Closes the settings dialog as well, so it doesn't outlive this window.
                mUserSettingForm.Close();
            }
        }
    }
}
