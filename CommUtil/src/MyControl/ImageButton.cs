/*
 * Turns the image switch into a clickable toggle. Pressing the mouse flips Status and its image,
 * releasing it raises StatusChange, and with IsAutoOff the switch returns to off so it acts as a
 * push button. Hovering shows the hover image and a hand cursor, and leaving restores both.
 * Disabling shows the disabled image, and IsDisableButtonOp detaches all four mouse handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommUtil.MyControl
{
    /// <summary>
    /// 具有按钮功能的ImageSwitch
    /// 当鼠标停在其上的时候，图像更改为mImageOver
    /// 当鼠标按下的时候，切换Status并显示对应的图像
    /// 当鼠标抬起的时候，触发StatusChange事件，如果IsAutoOff为true，那么Status重新设置为false
    /// 如果不设置mImageOver状态的图像，默认情况下，保持和mImageOff状态一致
    /// </summary>
    public class ImageButton : ImageSwitch
    {
        protected Image mImageOver = null;  //指示当鼠标Over的时候的图像
        protected Image mImageDisable = null;   //控件处于Disable状态的图像

        /// <summary>
        /// Cursor saved on mouse enter and put back on leave; it starts as the arrow.
        /// </summary>
        private Cursor mLastCursor = null;  //鼠标离开时，恢复前一个状态的光标

        public Image ImageOver
        {
            get
            {
                return mImageOver;
            }
            set
            {
                mImageOver = value;
            }
        }

        public Image ImageDisable
        {
            get
            {
                return mImageDisable;
            }
            set
            {
                mImageDisable = value;
            }
        }

        public event StatusChangeHandler StatusChange;  //Status变更的时候触发的函数


        private bool mIsAutoOff = false;    //如果设置IsAutoOff为true，那么Status会在鼠标抬起时候重新设置为false
        private bool mIsRecover = false;    //如果设置IsRecover为true，那么自动Off之后显示mImageOff的图像，否则显示mImageOver的图像
        private bool mIsDisableButtonOp = false;    //是否禁用Button的行为，如果禁用Button的行为，那么当鼠标按下的时候没有其他变化，当鼠标略过的时候也没有其他变化

        public bool IsAutoOff
        {
            get
            {
                return mIsAutoOff;
            }
            set
            {
                mIsAutoOff = value;
            }
        }

        public bool IsRecover
        {
            get
            {
                return mIsRecover;
            }
            set
            {
                mIsRecover = value;
            }
        }

        public bool IsDisableButtonOp
        {
            get
            {
                return mIsDisableButtonOp;
            }
            set
            {
                // The equality check keeps the handlers from being attached twice; removal works
                // with new delegate instances because delegates compare by target and method.
                if (mIsDisableButtonOp != value)
                {
                    mIsDisableButtonOp = value;
                    if (mIsDisableButtonOp)
                    {
                        RemoveEventHandlerToInsideControl(this);
                    }
                    else
                    {
                        AddEventHandlerToInsideControl(this);
                    }
                }
            }
        }
        
        public ImageButton() : base()
        {
            mLastCursor = Cursors.Arrow;
            AddEventHandlerToInsideControl(this);
            EnabledChanged += new EventHandler(ImageButton_EnabledChanged);
        }

        void ImageButton_EnabledChanged(object sender, EventArgs e)
        {
            // Keeps the image in step when Enabled is set directly; the nested Enabled assignment
            // inside EnabledImage repeats the same value and so raises no further EnabledChanged.
            EnabledImage = Enabled;
        }

        protected virtual void AddEventHandlerToInsideControl(Control subCtrl)
        {
            if (subCtrl != null)
            {
                subCtrl.MouseEnter += new EventHandler(ImageButton_MouseEnter);
                subCtrl.MouseLeave += new EventHandler(ImageButton_MouseLeave);
                subCtrl.MouseDown += new MouseEventHandler(ImageButton_MouseDown);
                subCtrl.MouseUp += new MouseEventHandler(ImageButton_MouseUp);
            }
        }

        protected virtual void RemoveEventHandlerToInsideControl(Control subCtrl)
        {
            if (subCtrl != null)
            {
                subCtrl.MouseEnter -= new EventHandler(ImageButton_MouseEnter);
                subCtrl.MouseLeave -= new EventHandler(ImageButton_MouseLeave);
                subCtrl.MouseDown -= new MouseEventHandler(ImageButton_MouseDown);
                subCtrl.MouseUp -= new MouseEventHandler(ImageButton_MouseUp);
            }
        }
      


        private void ImageButton_MouseEnter(object sender, EventArgs e)
        {
            mLastCursor = this.Cursor;
            this.Cursor = Cursors.Hand;

            // The hover image is shown only while off, so a button that is on keeps its on image.
            if (Status != true && mImageOver != null)
            {
                ChangeImage(mImageOver);
            }
        }

        private void ImageButton_MouseLeave(object sender, EventArgs e)
        {
            ResetImageToNormal();
        }

        /// <summary>
        /// 重新Reset
        /// </summary>
        public void ResetImageToNormal()
        {
            this.Cursor = mLastCursor;
            // Reassigning Status redraws the image for the current status, which replaces the
            // hover image.
            Status = Status;
        }

        public bool EnabledImage
        {
            get
            {
                return Enabled;
            }
            set
            {
                if (value == false)
                {
                    // A null disabled image clears the displayed picture rather than keeping the
                    // last one.
                    ChangeImage(mImageDisable);                    
                }
                else
                {
                    Status = Status;
                }

                Enabled = value;
            }
        }

        /// <summary>
        /// 鼠标按下的时候，切换Status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButton_MouseDown(object sender, MouseEventArgs e)
        {
            // SetStatus shows ImageOn or ImageOff at once, so the pressed state is visible before
            // release.
            Status = !Status;
        }

        /// <summary>
        /// 主动触发StatusChange事件
        /// </summary>
        public void FireStatusChange()
        {
            if (StatusChange != null)
            {
                // Handlers receive the current Status; callers can raise this without any click.
                StatusChange(this, Status);
            }
        }

        /// <summary>
        /// 当鼠标抬起的时候，如果自动Off，那么改变Status的状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButton_MouseUp(object sender, MouseEventArgs e)
        {            
            // The event fires before the auto-off reset, so handlers see the toggled value. For
            // example, with IsAutoOff set and Status false, pressing makes it true, handlers
            // receive true, and then Status returns to false.
            FireStatusChange();

            if (mIsAutoOff && Status == true)
            {
                Status = !Status;

                //如果切换为off的状态，那么根据IsRecover显示ImageOff或ImageOver的图像
                if (Status == false)
                {
                    // Setting Status to false already showed ImageOff; this replaces it with
                    // ImageOver unless IsRecover is set.
                    Image tempImg = (IsRecover ? mImageOff : mImageOver);
                    if (tempImg != null)
                    {
                        ChangeImage(tempImg);
                    }
                }
            }
        }
    }
}
