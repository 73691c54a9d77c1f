/*
 * A small always-on-top window whose progress bar advances by StepInterval on each tick of a UI
 * timer once TimerStart is called. It stops at 100, or wraps to 0 when IsAutoRestart is set.
 * SafeShow and SafeHide move onto the UI thread, so a worker thread can show or hide it. Closing
 * the form stops the timer.
 */
using System;
using System.Windows.Forms;

namespace CommUtil.MyControl
{
    public partial class LoadingForm : Form
    {
        private bool mIsAutoRestart = false;        //图像状态永久循环载入一次

        private int mPercent;

        private int mStepInterval = 5;

        public LoadingForm(string title)
        {
            InitializeComponent();
            this.Text = title;
            // SafeShow and SafeHide find the UI thread through the handle, so it is made here.
            CreateHandle();
        }

        public int StepInterval
        {
            get
            {
                return mStepInterval;
            }
            set
            {
                mStepInterval = value;
            }
        }

        public void Reset()
        {
            // Only the field is cleared; the bar updates on the next tick or visibility change.
            mPercent = 0;
        }

        public bool IsAutoRestart
        {
            get
            {
                return mIsAutoRestart;
            }
            set
            {
                mIsAutoRestart = value;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // With the 500 ms interval and a step of 5, the bar fills after 20 ticks, about 10
            // seconds. With auto-restart, 95 + 5 wraps straight to 0, so 100 is never shown.
            mPercent += mStepInterval;
            if (mPercent >= 100)
            {
                if (mIsAutoRestart == true)
                {
                    mPercent = 0;
                }
                else
                {
                    mPercent = 100;
                }
            }
            this.progressBar1.Value = mPercent;
        }

        private void LoadingForm_Load(object sender, EventArgs e)
        {

        }

        private void LoadingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            timer1.Stop();
        }

        public void TimerStart()
        {
            this.timer1.Start();
        }

        public void SetPercentage(int val)
        {
            // ProgressBar.Value must lie within the bar's range, 0 to 100 by default, or the
            // assignment throws.
            mPercent = val;

            this.progressBar1.Value = mPercent;
        }

        public void SetTitle(string title)
        {
            this.Text = title;
        }

        private delegate void SafeDelegate();
        public void SafeShow()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SafeDelegate(SafeShow));
                return;
            }
            this.Show();
        }
        public void SafeHide()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SafeDelegate(SafeHide));
                return;
            }
            this.Hide();
        }

        private void LoadingForm_VisibleChanged(object sender, EventArgs e)
        {
            this.progressBar1.Value = mPercent;
        }
    }
}
