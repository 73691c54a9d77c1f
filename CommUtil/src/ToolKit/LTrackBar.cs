/*
 * Draws a single-knob slider. Its position is Percentage, a 0–1 fraction of the track between the
 * mLeftSpace margins, filled ON left of the knob and OFF right of it. Pressing anywhere on the
 * control or its start and end labels jumps the knob to the pointer and drags it until release.
 * Each move runs through CheckBarChangedAndUpdatePosition and raises BarChangedEvent via
 * mDelayTriggerTimer_Tick. After EnableNumberMode, Number maps the fraction onto a whole-number
 * range with a step, and the value label follows the knob.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace CommUtil.ToolKit
{
    public partial class LTrackBar : UserControl
    {
        [Browsable(true), Category("自訂"), Description("Top Space Height")]
        public int TopSpace { get; set; }

        int mBarHeight = 10;
        [Browsable(true), Category("自訂"), Description("The Bar Height")]
        public int BarHeight
        {
            get { return mBarHeight; }
            set
            {
                mBarHeight = value;
                // Height 10 gives a 20-pixel knob and a margin of 20/2 + 5 = 15, so a knob centred
                // on either end of the track stays 5 pixels inside the control.
                mKnobWidth = (int)(20.0f * (mBarHeight / 10.0f));
                mLeftSpace = (mKnobWidth / 2) + 5;
                if (mKnobImg != null) mKnobImg.Dispose();
                using (Bitmap img = Properties.Resources.knobs) mKnobImg = UIUtil.GetResizedImage(img, mKnobWidth, mKnobWidth);
            }
        }

        [Browsable(true), Category("自訂"), Description("The Start Text")]
        public string TextStart
        {
            set { mTxtStart.Text = value; }
            get { return mTxtStart.Text; }
        }

        [Browsable(true), Category("自訂"), Description("The End Text")]
        public string TextEnd
        {
            set { mTxtEnd.Text = value; }
            get { return mTxtEnd.Text; }
        }

        Color mColorON;
        [Browsable(true), Category("自訂"), Description("The bar color ON.")]
        public Color ColorON
        {
            get { return mColorON; }
            set
            {
                mColorON = value;
                if (mBrushOn != null) mBrushOn.Dispose();
                mBrushOn = new SolidBrush(mColorON);
            }
        }

        public Color mColorOff;
        [Browsable(true), Category("自訂"), Description("The bar color OFF.")]
        public Color ColorOFF
        {
            get { return mColorOff; }
            set
            {
                mColorOff = value;
                if (mBrushOff != null) mBrushOff.Dispose();
                mBrushOff = new SolidBrush(mColorOff);
            }
        }

        float mPercentage;
        [Browsable(true), Category("自訂"), Description("Show the percentage of the bar.")]
        public float Percentage
        {
            get
            {
                return mPercentage;
            }
            set
            {
                float v = value;
                if (v > 1) v = 1.0f;
                else if (v < 0) v = 0.0f;
                mPercentage = v;
                Invalidate();
            }
        }

        int mKnobWidth = 20;
        int mLeftSpace = 15;
        Brush mBrushOn;
        Brush mBrushOff;
        Bitmap mKnobImg = null;
        int mLastWidth = 0;
        int mKnobX = 0;
        /// <summary>
        /// The property setters here touch no child labels, so they can run before
        /// InitializeComponent creates them.
        /// </summary>
        public LTrackBar()
        {
            this.Percentage = 0.0f;
            this.ColorON = Color.Gold;
            this.ColorOFF = Color.SlateGray;
            this.TopSpace = 20;
            this.BarHeight = 10;

            this.InitializeComponent();
        }

        bool mIsEnableNumberMode = false;
        int mNumMin;
        int mNumMax;
        int mNumRange;
        int mNumStep;
        /// <summary>
        /// Number gives meaningful values only after this call has set the range and step. The
        /// start and end labels then show the limits, such as 0 and 100.
        /// </summary>
        public void EnableNumberMode(int min, int max, int step)
        {
            this.mIsEnableNumberMode = true;

            this.mNumMin = min;
            this.mNumMax = max;
            this.mNumRange = max - min;
            this.mNumStep = step;

            this.TextStart = mNumMin.ToString();
            this.TextEnd = mNumMax.ToString();
        }

        /// <summary>
        /// The setter maps back to a fraction, so 50 on 0..100 stores 0.5, and out-of-range numbers
        /// clamp to an end. The getter truncates to a multiple of mNumStep instead of rounding:
        /// with 0..100, step 5 and Percentage 0.47, 47/5 = 9.4 becomes 9, giving 45. The cast cuts
        /// toward zero, so on -10..90 a raw -7.3 gives -5.
        /// </summary>
        public int Number
        {
            set
            {
                float v = value;
                Percentage = (v - mNumMin) / mNumRange;
                SetToolTip(Number.ToString());
            }
            get
            {
                return (int)(((Percentage * mNumRange) + mNumMin) / mNumStep) * mNumStep;
            }
        }

        /// <summary>
        /// Centres the label on the knob: width 747, margin 15 and Percentage 0.5 put its left edge
        /// at 358 + 15 minus half the label width.
        /// </summary>
        public void SetToolTip(string msg)
        {
            mTxtInfo.Text = msg;
            int nKnobPosX = (int)((Width - (2 * mLeftSpace)) * Percentage);
            mTxtInfo.Left = nKnobPosX + mLeftSpace - (mTxtInfo.Width / 2);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Parent != null && Percentage >= 0)
            {
                int nBarWidth_X = (int)((Width - (2 * mLeftSpace)) * Percentage);
                // The knob image is centred on the boundary between the fills, and its top sits
                // (knob - bar)/2 above the bar, which is 15 for the defaults.
                mKnobX = nBarWidth_X + mLeftSpace - (mKnobWidth / 2);

                Rectangle mRectON = new Rectangle(mLeftSpace, TopSpace, nBarWidth_X, BarHeight);
                e.Graphics.FillRectangle(mBrushOn, mRectON);

                Rectangle mRectOFF = new Rectangle(mLeftSpace + nBarWidth_X, TopSpace, Width - nBarWidth_X - (2 * mLeftSpace), BarHeight);
                e.Graphics.FillRectangle(mBrushOff, mRectOFF);

                mLastWidth = nBarWidth_X;

                if (mKnobImg != null)
                {
                    e.Graphics.DrawImage(mKnobImg, mKnobX, TopSpace - ((mKnobWidth - BarHeight) / 2));
                }
            }

            base.OnPaint(e);
        }

        bool mIsMosueDown = false;
        /// <summary>
        /// Any pointer x becomes the new fraction, with no hit test: x 373 gives (373 - 15)/717 ≈
        /// 0.499. Positions beyond the margins are clamped to the ends, and a change raises the
        /// event synchronously through the tick handler.
        /// </summary>
        private void CheckBarChangedAndUpdatePosition(int x)
        {
            float tNowLPercent = (float)(x - mLeftSpace) / (Width - (2 * mLeftSpace));
            tNowLPercent = Math.Max(0.0f, Math.Min(1.0f, tNowLPercent));

            if (Percentage != tNowLPercent)
            {
                Percentage = tNowLPercent;
                mIsBarChanged = true;
                mDelayTriggerTimer_Tick(this, new EventArgs());
            }
            else
            {
                Percentage = tNowLPercent;
            }
        }

        #region Mouse Event
        private void CommonMouseMove(object sender, MouseEventArgs e)
        {
            if (mIsMosueDown)
            {
                CheckBarChangedAndUpdatePosition(e.X);
            }
        }

        private void LTrackBar_MouseMove(object sender, MouseEventArgs e)
        {
            CommonMouseMove(sender, e);
        }

        /// <summary>
        /// Any press starts the drag and jumps the knob to the pointer.
        /// </summary>
        private void CommonMouseDown(object sender, MouseEventArgs e)
        {
            mIsMosueDown = true;
            CheckBarChangedAndUpdatePosition(e.X);
        }

        private void CommonMouseUp(object sender, MouseEventArgs e)
        {
            mIsMosueDown = false;
        }

        private void LTrackBar_MouseUp(object sender, MouseEventArgs e)
        {
            CommonMouseUp(sender, e);
        }

        private void LTrackBar_MouseDown(object sender, MouseEventArgs e)
        {
            CommonMouseDown(sender, e);
        }
        #endregion

        private void LTrackBar_SizeChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void LTrackBar_Load(object sender, EventArgs e)
        {

        }

        private void LTrackBar_EnabledChanged(object sender, EventArgs e)
        {

        }
       
        bool mIsBarChanged = false;
        public event EventHandler<EventArgs> BarChangedEvent;
        /// <summary>
        /// Consumes the change flag, so each recorded change raises one event. In number mode the
        /// label is first refreshed with the stepped Number; otherwise its text stays as the caller
        /// last set it through SetToolTip.
        /// </summary>
        private void mDelayTriggerTimer_Tick(object sender, EventArgs e)
        {
            if (mIsBarChanged)
            {
                mIsBarChanged = false;
                if (mIsEnableNumberMode) SetToolTip(Number.ToString());
                if (BarChangedEvent != null) BarChangedEvent(this, e);
            }
        }

        #region Mouse Event
        private void mTxtStart_MouseMove(object sender, MouseEventArgs e)
        {
            CommonMouseMove(sender, e);
        }

        private void mTxtStart_MouseDown(object sender, MouseEventArgs e)
        {
            CommonMouseDown(sender, e);
        }

        private void mTxtStart_MouseUp(object sender, MouseEventArgs e)
        {
            CommonMouseUp(sender, e);
        }

        /// <summary>
        /// The end label is docked right, so its local X is shifted by its Left to give control
        /// coordinates before the shared handlers use it.
        /// </summary>
        private void mTxtEnd_MouseMove(object sender, MouseEventArgs e)
        {
            MouseEventArgs arg = new MouseEventArgs(e.Button, e.Clicks, e.X + mTxtEnd.Left, e.Y, e.Delta);
            CommonMouseMove(sender, arg);
        }

        private void mTxtEnd_MouseDown(object sender, MouseEventArgs e)
        {
            MouseEventArgs arg = new MouseEventArgs(e.Button, e.Clicks, e.X + mTxtEnd.Left, e.Y, e.Delta);
            CommonMouseDown(sender, arg);
        }

        private void mTxtEnd_MouseUp(object sender, MouseEventArgs e)
        {
            MouseEventArgs arg = new MouseEventArgs(e.Button, e.Clicks, e.X + mTxtEnd.Left, e.Y, e.Delta);
            CommonMouseUp(sender, arg);
        }
        #endregion
    }
}
