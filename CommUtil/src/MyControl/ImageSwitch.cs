/*
 * A picture box that shows one image when its status is on and another when it is off, and can
 * blink between them on a timer. Every status change goes through SetStatus, which moves onto the
 * UI thread because blinking runs on a thread-pool timer. StartBlank arms the timer, CheckStatus
 * flips only the shown image on each tick and leaves Status alone, and StopBlank halts the timer
 * and assigns mStopBlankStatus to Status. DrawImageMode decides whether images go to Image or to
 * BackgroundImage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace CommUtil.MyControl
{
    public class ImageSwitch : PictureBox
    {
        #region 属性设置

        private int mBlankInterval = 500;
        private const int DEFAULT_BLANK_TIME = 500;
        /// <summary>
        /// Milliseconds of blinking left; each tick reduces it by the interval.
        /// </summary>
        private int mBlankDuration;   //闪烁剩余持续时间
        public int BlankInterval
        {
            get
            {
                return mBlankInterval;
            }
            set
            {
                mBlankInterval = value;
            }
        }
        private bool mStopBlankStatus;     //闪烁之后最终停止的状态
        private bool mBlankStatus;          //当前闪烁时候的状态
        private System.Threading.TimerCallback timerDelegate;       //定时器委托
        private System.Threading.Timer mBlankTimer;             //闪烁周期，隔某个时间更改一次状态，看上去图表不断闪烁

        protected Image mCurrentImg = null; //当前image

        private bool mIsUnlimitedBlank;         //是否不限时间闪烁
        /// <summary>
        /// 绘制区域
        /// </summary>
        private DrawImageModes mDrawImageMode;
        /// <summary>
        /// 绘制区域
        /// </summary>
        public DrawImageModes DrawImageMode
        {
            get
            {
                return mDrawImageMode;
            }
            set
            {
                mDrawImageMode = value;
            }
        }

        protected Image mImageOn;
        public Image ImageOn
        {
            get
            {
                return mImageOn;
            }
            set
            {
                mImageOn = value;
                // Reassigning Status redraws with the new image at once.
                Status = Status;
            }
        }

        protected Image mImageOff;
        public Image ImageOff
        {
            get
            {
                return mImageOff;
            }
            set
            {
                mImageOff = value;
                Status = Status;
            }
        }


        private bool mStatus;
        public bool Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                SetStatus(value, false);
            }
        }

        private System.ComponentModel.IContainer components = null;

        private delegate void SetStatusDelegate(bool status, bool isOnlyImage);
        /// <summary>
        /// 设置并显示状态
        /// </summary>
        /// <param name="status">状态是否为true</param>
        /// <param name="isOnlyImage">如果为true，那么只显示图像，不设置Status属性</param>
        private void SetStatus(bool status, bool isOnlyImage)
        {
            // Timer ticks arrive off the UI thread, so the call is re-run synchronously through
            // Invoke. Any exception from Invoke, such as when the handle is gone, is ignored.
            if (InvokeRequired)
            {
                try
                {
                    this.Invoke(new SetStatusDelegate(SetStatus), new object[] { status, isOnlyImage });
                }
                catch
                {
                }
                return;
            }
            // Blink ticks pass true here so only the picture toggles, and Status and the state
            // StopBlank returns to keep their real value.
            if (false == isOnlyImage)
            {
                this.mStopBlankStatus = status;
                mStatus = status;
            }

            // A null image for the target state leaves whatever picture is currently shown.
            if (status == true)
            {
                if (mImageOn != null)
                {
                    ChangeImage(mImageOn);
                }
            }
            else
            {
                if (mImageOff != null)
                {
                    ChangeImage(mImageOff);
                }
            }
        }




        protected Image ResizeSourceImage(Image origImg)
        {
            Image destImg = origImg;
            if (origImg != null)
            {
                // Scales to the control's height and keeps the aspect ratio, using integer
                // division. For example, Height 32 and a 64x48 image give 32*64/48 = 42 wide and
                // 32 high. A null image is returned as it is.
                int destW = Height * origImg.Width / origImg.Height;
                int destH = Height;
                Bitmap bm = new Bitmap(destW, destH);
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(origImg, new Rectangle(0, 0, destW, destH), new Rectangle(0, 0, origImg.Width, origImg.Height), GraphicsUnit.Pixel);
                g.Dispose();
                destImg = bm;
            }
            return destImg;
        }

        #endregion

        #region 闪烁回调函数

        public ImageSwitch()
        {
            InitializeComponent();
            timerDelegate = new System.Threading.TimerCallback(CheckStatus);
        }

        /// <summary>
        /// 指定开始闪烁一定时间
        /// </summary>
        /// <param name="blankDuration">闪烁持续时候，如果为负数，代表无限制闪烁，需要调用StopBlank来终止</param>
        /// <param name="stopStatus">闪烁之后最终的状态，有可能为true，也有可能为false</param>
        public void StartBlank(int blankDuration, bool stopStatus)
        {
            mStopBlankStatus = stopStatus;

            // Any negative duration blinks until StopBlank is called.
            mIsUnlimitedBlank = (blankDuration < 0);

            mBlankDuration = blankDuration;
            // Blinking starts from the current status, so the first tick shows the opposite image.
            mBlankStatus = mStatus;

            if (mBlankTimer == null)
            {
                // The timer is created once without a period and reused by later calls; Change
                // both starts it and resets its period to the current interval.
                mBlankTimer = new System.Threading.Timer(timerDelegate);
            }
            mBlankTimer.Change(mBlankInterval, mBlankInterval);
        }

        public void StopBlank()
        {
            mIsUnlimitedBlank = false;
            mBlankDuration = -1;
            if (mBlankTimer != null)
            {
                // A value of -1 for both due time and period disables the timer without disposing
                // it.
                mBlankTimer.Change(-1, -1);
            }

            Status = mStopBlankStatus;
        }

        private void CheckStatus(Object stateInfo)
        {
            // A tick can still arrive after the control is disposed, so it returns without
            // touching the control.
            if (this.IsDisposed == true)
            {
                return;
            }

            if (mIsUnlimitedBlank == true)
            {
                mBlankStatus = !mBlankStatus;
                SetStatus(mBlankStatus, true);

                return;
            }

            // Example: a duration of 2000 and an interval of 500 leave 1500, 1000 and 500 after
            // three toggling ticks; the fourth tick reaches 0 and stops.
            mBlankDuration -= mBlankInterval;

            if (mBlankDuration <= 0)
            {
                StopBlank();
                return;
            }

            mBlankStatus = !mBlankStatus;
            SetStatus(mBlankStatus, true);
        }
        #endregion

        protected void ChangeImage(Image newImage)
        {
            // Background mode sets BackgroundImage and every other mode sets Image; HideImage uses
            // the same rule.
            if (mDrawImageMode == DrawImageModes.Background)
            {
                BackgroundImage = newImage;
            }
            else
            {
                Image = newImage;
            }
        }

        /// <summary>
        /// 隐藏图像
        /// </summary>
        public void HideImage()
        {
            if (mDrawImageMode == DrawImageModes.Background)
            {
                BackgroundImage = null;
            }
            else
            {
                Image = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && mBlankTimer != null)
            {
                mBlankTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "ImageSwitch";
            this.ResumeLayout(false);
        }
    }
}
