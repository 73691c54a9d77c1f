/*
 * Offers to reflash the board. Fix runs avrdude to write the init hex file over the serial port
 * while a modal progress form is shown, then asks for a restart and ends the application. Ignore
 * moves on to the detection window. A WinForms timer polls the flashing process every 100 ms,
 * advances the progress bar, and closes the progress form when the process exits or the wait runs
 * out.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace ArduinoVP.CodeBlock.View
{
    /// <summary>
    /// AuthorizeFix.xaml 的互動邏輯
    /// </summary>
    public partial class AuthorizeFix : Window
    {
        /// <summary>
        /// Timeout measured in timer ticks: 100 ticks of 100 ms is about ten seconds.
        /// </summary>
        readonly int TOTAL_WAIT_FIX_TIME = 100;

        System.Windows.Forms.Timer mWinTimer;
        int mWaitFixTick;
        Boolean mIsFixing;
        BrivetorBuildForm mBrivetorBuildForm;
        Process mProgramProcess;
        bool mProgramResult;

        public AuthorizeFix()
        {
            InitializeComponent();
            mWinTimer = new System.Windows.Forms.Timer();
            mWinTimer.Interval = 100;
            mWinTimer.Tick += new EventHandler(MWinTimer_Tick);
        }

        private void MWinTimer_Tick(object sender, EventArgs e)
        {
            if (mIsFixing == false)
            {
                mWinTimer.Stop();
                return;
            }

            if (mBrivetorBuildForm != null)
            {
                // The tick count also drives the progress bar: tick*100/100 equals the tick, so
                // each tick adds one percent.
                mWaitFixTick++;
                // force stop
                if (mWaitFixTick >= TOTAL_WAIT_FIX_TIME)
                {
                    mIsFixing = false;
                    mWinTimer.Stop();
                    mBrivetorBuildForm.Close();
                    if (mProgramProcess != null)
                    {
                        if (!mProgramProcess.HasExited) 
                        {
                            mProgramProcess.Kill();
                        }
                    }
                    return;
                }
                else if (mProgramProcess != null && mProgramProcess.HasExited)
                {
                    // Setting the count to the limit shows 100% now and sends the next tick into
                    // the close branch above. Closing the progress form there lets ShowDialog in
                    // Fix_Click return.
                    mWaitFixTick = TOTAL_WAIT_FIX_TIME;
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    // Only exit code 0 counts as success; a killed or failed run leaves
                    // mProgramResult false.
                    if (mProgramProcess.ExitCode == 0)
                    {
                        mProgramResult = true;
                    }
                }

                mBrivetorBuildForm.SetMessage("", mWaitFixTick * 100 / TOTAL_WAIT_FIX_TIME);
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // Process.Exited is raised on a thread-pool thread, so the window is closed through
            // the dispatcher.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
        }

        private void Fix_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi;
            CommonDataObj dataObj = CommonDataObj.GetInstance();

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            psi = new ProcessStartInfo(".\\Tools\\avrdude.exe");
            // These avrdude options target an ATmega2560 through the wiring programmer at 115200
            // baud. They skip chip erase (-D) and write the Intel-hex file to flash. The \\.\
            // prefix is the Windows device-path form of the serial port.
            psi.Arguments = String.Format(
                "-C\".\\avrdude.conf\" -patmega2560 -cwiring -P\\\\.\\{0} -b115200 -D -Uflash:w:\"{1}\":i ",
                dataObj.ArduinoCommMgr.GetSerialPort(), dataObj.GetDownloadInitFileName());
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.WorkingDirectory = ".\\Tools";
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;

            mProgramProcess = new Process();
            mProgramProcess.StartInfo = psi;
            mProgramProcess.Start();

            // The flags are set before the timer starts, because a tick that finds mIsFixing false
            // stops the timer.
            mIsFixing = true;
            mProgramResult = false;
            mWinTimer.Start();

            mBrivetorBuildForm = new BrivetorBuildForm();
            mBrivetorBuildForm.SetMessage("", 0);
            mBrivetorBuildForm.Height = 90;
            mBrivetorBuildForm.Width = 300;
            mBrivetorBuildForm.Topmost = true;
            mBrivetorBuildForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog blocks here, but its modal loop still pumps messages, so the WinForms
            // timer keeps ticking until it closes this form.
            mBrivetorBuildForm.ShowDialog();
            string strRestartMsg = "";
            if (mProgramResult)
            {
                strRestartMsg = (string)this.FindResource("RestartRequest");
            }
            else
            {
                strRestartMsg = (string)this.FindResource("MW_ProgramFailUSBUnplug");
            }
            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(strRestartMsg, (string)this.FindResource("RestartRequestTitle"), MessageBoxButtons.OK);
            Close();

            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                // Ends the whole process with its current exit code once the user confirms.
                System.Environment.Exit(System.Environment.ExitCode);
            }
        }

        private void Ignore_Click(object sender, RoutedEventArgs e)
        {
            ArduinoDetectForm arduinoDetectForm = new ArduinoDetectForm();
            Close();
            arduinoDetectForm.Show();
        }
    }
}
