/*
 * Draws a two-handle range slider. PercentageMin and PercentageMax are each a 0–1 fraction of the
 * track between the mLeftSpace margins; they bound a highlighted span whose ends map onto
 * MinValue..MaxValue rounded to Step. OnPaint turns the fractions into pixel rectangles and
 * records where the handles were drawn, and mouse-down hit-tests those positions to choose which
 * handle a drag moves. Every drag step goes through CheckBarChangedAndUpdatePosition, which keeps
 * the handles from crossing, moves the value labels and raises BarChangedEvent through
 * mDelayTriggerTimer_Tick. The start and end labels forward their mouse events, so a drag
 * continues over them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace CommUtil.ToolKit
{
    public partial class LRangeBar : UserControl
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
                // Handles scale with the bar: height 10 gives 20*(10/10) = 20 pixels and height 15
                // gives 30. The margin equals the handle width, so a handle at either end of the
                // track still fits inside the control.
                mArrWidth = (int)(20.0f * (mBarHeight / 10.0f));
                mLeftSpace = mArrWidth;
                if (mArrMinImg != null) mArrMinImg.Dispose();
                if (mArrMaxImg != null) mArrMaxImg.Dispose();
                using (Bitmap img = Properties.Resources.arr_min) mArrMinImg = UIUtil.GetResizedImage(img, mArrWidth, mArrWidth);
                using (Bitmap img = Properties.Resources.arr_max) mArrMaxImg = UIUtil.GetResizedImage(img, mArrWidth, mArrWidth);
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


        [Browsable(true), Category("自訂"), Description("Step")]
        public double Step { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        string mFormatMin = "0";
        string mFormatMax = "0";
        /// <summary>
        /// Sets the lower limit and the format string used for both the start label and the lower
        /// value label; for example SetMinValue(0, "0.0") shows 0.0.
        /// </summary>
        public void SetMinValue(double v, string fmt)
        {
            MinValue = v;
            mFormatMin = fmt;
            mTxtStart.Text = v.ToString(mFormatMin);
        }

        /// <summary>
        /// Same as SetMinValue for the upper limit, the end label and the upper value label.
        /// </summary>
        public void SetMaxValue(double v, string fmt)
        {
            MaxValue = v;
            mFormatMax = fmt;
            mTxtEnd.Text = v.ToString(mFormatMax);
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

        float mPercentageMax;
        [Browsable(true), Category("自訂"), Description("Show the percentage of the bar.")]
        public float PercentageMax
        {
            get
            {
                return mPercentageMax;
            }
            // Out-of-range input is clamped, so 1.3 stores 1 and -0.2 stores 0. Only a repaint is
            // requested here; the value label is moved by NowMaxValue's setter and the drag path.
            set
            {
                float v = value;
                if (v > 1) v = 1.0f;
                else if (v < 0) v = 0.0f;
                mPercentageMax = v;
                Invalidate();
            }
        }

        float mPercentageMin;
        [Browsable(true), Category("自訂"), Description("Show the percentage of the bar.")]
        public float PercentageMin
        {
            get
            {
                return mPercentageMin;
            }
            set
            {
                float v = value;
                if (v > 1) v = 1.0f;
                else if (v < 0) v = 0.0f;
                mPercentageMin = v;
                Invalidate();
            }
        }

        int mArrWidth = 20;
        int mLeftSpace = 20;
        Brush mBrushOn;
        Brush mBrushOff;
        Bitmap mArrMinImg = null;
        Bitmap mArrMaxImg = null;
        int mLastWidth = 0;
        int mArrMaxX = 0;
        int mArrMinX = 0;
        /// <summary>
        /// The colour, spacing and bar-height setters touch no child controls, so they can run
        /// before InitializeComponent. SetMinValue and SetMaxValue write the start and end labels,
        /// so they must come after it.
        /// </summary>
        public LRangeBar()
        {
            this.PercentageMax = 0.0f;
            this.ColorON = Color.Gold;
            this.ColorOFF = Color.SlateGray;
            this.TopSpace = 20;
            this.BarHeight = 10;
            this.InitializeComponent();
            this.SetMinValue(0, "0");
            this.SetMaxValue(10, "0");
            this.Step = 1;
        }

        /// <summary>
        /// Maps PercentageMin onto MinValue..MaxValue and snaps it to the nearest multiple of Step.
        /// With 0..10, Step 1 and PercentageMin 0.37, 3.7 becomes 4. Math.Round's default sends
        /// midpoints to the even multiple, so 2.5 gives 2.
        /// </summary>
        public double NowMinValue
        {
            get
            {
                double r = MaxValue - MinValue;
                r = MinValue + (r * PercentageMin);
                r = Math.Round(r / Step) * Step;
                return r;
            }
            // The reverse mapping: value 4 on 0..10 stores 0.4, and values outside the limits are
            // clamped to an end by PercentageMin. The lower label is then refreshed with the
            // snapped value.
            set
            {
                PercentageMin = (float)((value - MinValue) / (MaxValue - MinValue));
                SetToolTipMin(NowMinValue.ToString(mFormatMin));
            }
        }

        public double NowMaxValue
        {
            get
            {
                double r = MaxValue - MinValue;
                r = MinValue + (r * PercentageMax);
                r = Math.Round(r / Step) * Step;
                return r;
            }
            set
            {
                PercentageMax = (float)((value - MinValue) / (MaxValue - MinValue));
                SetToolTipMax(NowMaxValue.ToString(mFormatMax));
            }
        }

        /// <summary>
        /// Puts the upper label's left edge at the max handle: width 747, margin 20 and
        /// PercentageMax 0.5 give 20 + 353 = 373. It is then pushed right of the lower label and
        /// finally back inside the right edge, which wins if the two limits conflict.
        /// </summary>
        public void SetToolTipMax(string msg)
        {
            mTxtInfoMax.Text = msg;
            int mMaxPosX = (int)((Width - (2 * mLeftSpace)) * PercentageMax) + mLeftSpace;

            if (mMaxPosX < mTxtInfoMin.Right)
            {
                mMaxPosX = mTxtInfoMin.Right;
            }

            if (mMaxPosX + mTxtInfoMax.Width > Width)
            {
                mMaxPosX = Width - mTxtInfoMax.Width;
            }

            mTxtInfoMax.Left = mMaxPosX;
        }

        /// <summary>
        /// Ends the lower label at the min handle's position, clamped at the left edge, so the two
        /// labels frame the highlighted span.
        /// </summary>
        public void SetToolTipMin(string msg)
        {
            mTxtInfoMin.Text = msg;
            int mMinPosX = (int)((Width - (2 * mLeftSpace)) * PercentageMin) + mLeftSpace - mTxtInfoMin.Width;
            if (mMinPosX < 0)
            {
                mMinPosX = 0;
            }

            // When the labels would overlap, they are set side by side. If the pair no longer
            // fits, the upper label is pinned to the right edge and the lower one placed just left
            // of it; otherwise the upper label starts where the lower one ends.
            if (mTxtInfoMax.Left < (mTxtInfoMin.Width + mMinPosX))
            {
                if ((mTxtInfoMin.Width + mMinPosX + mTxtInfoMax.Width) > Width)
                {
                    mTxtInfoMax.Left = Width - mTxtInfoMax.Width;
                    mTxtInfoMin.Left = mTxtInfoMax.Left - mTxtInfoMin.Width;
                }
                else
                {
                    mTxtInfoMin.Left = mMinPosX;
                    mTxtInfoMax.Left = mTxtInfoMin.Right;
                }
            }
            else
            {
                mTxtInfoMin.Left = mMinPosX;
            }
        }

        /// <summary>
        /// Nothing is drawn until the control has a parent. The handle positions stored here are
        /// the ones CommonMouseDown hit-tests, so they always reflect the last paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Parent != null && PercentageMax >= 0)
            {
                int nBarWidthON_X = (int)((Width - (2 * mLeftSpace)) * PercentageMax);
                mArrMaxX = nBarWidthON_X + mLeftSpace;

                int nBarWidthOFF_X = (int)((Width - (2 * mLeftSpace)) * PercentageMin);
                // The min handle is drawn wholly left of its position and the max handle wholly
                // right, so the two images never cover each other, even when the span is empty.
                mArrMinX = nBarWidthOFF_X + mLeftSpace - mArrWidth;

                // Three fills: ON between the handles, OFF from the max handle to the right
                // margin, and OFF2 from the left margin to the min handle.
                Rectangle mRectON = new Rectangle(nBarWidthOFF_X + mLeftSpace, TopSpace, nBarWidthON_X - nBarWidthOFF_X, BarHeight);
                e.Graphics.FillRectangle(mBrushOn, mRectON);

                Rectangle mRectOFF = new Rectangle(mLeftSpace + nBarWidthON_X, TopSpace, Width - nBarWidthON_X - (2 * mLeftSpace), BarHeight);
                e.Graphics.FillRectangle(mBrushOff, mRectOFF);

                Rectangle mRectOFF2 = new Rectangle(mLeftSpace, TopSpace, nBarWidthOFF_X, BarHeight);
                e.Graphics.FillRectangle(mBrushOff, mRectOFF2);

                mLastWidth = nBarWidthON_X;

                // Centres each handle image on the bar: with TopSpace 20, handle 20 and bar 10,
                // the image top is 20 - 5 = 15.
                if (mArrMaxImg != null)
                {
                    e.Graphics.DrawImage(mArrMaxImg, mArrMaxX, TopSpace - ((mArrWidth - BarHeight) / 2));
                }

                if (mArrMinImg != null)
                {
                    e.Graphics.DrawImage(mArrMinImg, mArrMinX, TopSpace - ((mArrWidth - BarHeight) / 2));
                }
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Which handle the current drag moves, and whether a drag is in progress. CommonMouseDown
        /// sets both; CommonMouseUp clears the latter.
        /// </summary>
        bool mIsActiveMin = false;
        bool mIsMosueDown = false;
        /// <summary>
        /// Converts a control x to a track fraction and moves the active handle; for example x 373
        /// with margin 20 and width 747 gives 353/707 ≈ 0.499.
        /// </summary>
        private void CheckBarChangedAndUpdatePosition(int x)
        {
            float tNowLPercent = (float)(x - mLeftSpace) / (Width - (2 * mLeftSpace));
            tNowLPercent = Math.Max(0.0f, Math.Min(1.0f, tNowLPercent));
            
            // The min handle is capped at the max handle and the max handle is floored at the min
            // handle, and the setters clamp to 0..1, so PercentageMin ≤ PercentageMax holds after
            // every drag step.
            if (mIsActiveMin)
            {
                if (tNowLPercent > PercentageMax)
                {
                    tNowLPercent = PercentageMax;
                }

                if (PercentageMin != tNowLPercent)
                {
                    PercentageMin = tNowLPercent;
                    // Marks the change and calls the tick handler directly, so BarChangedEvent is
                    // raised synchronously during this move.
                    mIsBarChanged = true;
                    mDelayTriggerTimer_Tick(this, new EventArgs());
                }
                else
                {
                    PercentageMin = tNowLPercent;
                }

                SetToolTipMin(NowMinValue.ToString(mFormatMin));
            }
            else
            {
                if (tNowLPercent < PercentageMin)
                {
                    tNowLPercent = PercentageMin;
                }

                if (PercentageMax != tNowLPercent)
                {
                    PercentageMax = tNowLPercent;
                    mIsBarChanged = true;
                    mDelayTriggerTimer_Tick(this, new EventArgs());
                }
                else
                {
                    PercentageMax = tNowLPercent;
                }

                SetToolTipMax(NowMaxValue.ToString(mFormatMax));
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

        private void LRangeBar_MouseMove(object sender, MouseEventArgs e)
        {
            CommonMouseMove(sender, e);
        }

        /// <summary>
        /// A drag starts only when the press lands on a handle image as last painted; presses
        /// elsewhere on the bar do nothing. The min handle is tested second, so where both tests
        /// pass, at x exactly on a shared position, the min handle wins.
        /// </summary>
        private void CommonMouseDown(object sender, MouseEventArgs e)
        {
            int tMouseX = e.X;
            int x = tMouseX - mArrMaxX;
            if (x >= 0 && x <= mArrWidth)
            {
                mIsActiveMin = false;
                mIsMosueDown = true;
            }

            x = tMouseX - mArrMinX;
            if (x >= 0 && x <= mArrWidth)
            {
                mIsActiveMin = true;
                mIsMosueDown = true;
            }

            // The press itself also moves the chosen handle to the pointer.
            if (mIsMosueDown)
            {
                CheckBarChangedAndUpdatePosition(e.X);
            }
        }

        private void CommonMouseUp(object sender, MouseEventArgs e)
        {
            mIsMosueDown = false;
        }

        private void LRangeBar_MouseUp(object sender, MouseEventArgs e)
        {
            CommonMouseUp(sender, e);
        }

        private void LRangeBar_MouseDown(object sender, MouseEventArgs e)
        {
            CommonMouseDown(sender, e);
        }
        #endregion

        private void LRangeBar_SizeChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void LRangeBar_Load(object sender, EventArgs e)
        {

        }

        private void LRangeBar_EnabledChanged(object sender, EventArgs e)
        {

        }
       
        bool mIsBarChanged = false;
        public event EventHandler<EventArgs> BarChangedEvent;
        /// <summary>
        /// Raises BarChangedEvent once per recorded change and clears the flag, so a call with
        /// nothing pending does nothing. It is reached directly from the drag code and from the
        /// timer Tick wired in the designer.
        /// </summary>
        private void mDelayTriggerTimer_Tick(object sender, EventArgs e)
        {
            if (mIsBarChanged)
            {
                mIsBarChanged = false;
                if (BarChangedEvent != null) BarChangedEvent(this, e);
            }
        }

        #region Mouse Event
        /// <summary>
        /// The start label is docked at the control's left edge at x 0, so its coordinates already
        /// match the control's and are passed through unchanged.
        /// </summary>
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
