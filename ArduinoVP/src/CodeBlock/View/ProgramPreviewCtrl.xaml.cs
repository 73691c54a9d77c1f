/*
 * A minimap control shows a snapshot brush as its canvas background and lets the user drag a
 * viewport rectangle across it. The rectangle's position is reported as fractions of the canvas
 * size through ViewBlockPositionChangedEvent. Other code can move or resize the rectangle using
 * the same fractions. A zoom slider maps levels piecewise-linearly onto a scale from 0.4 to 2,
 * where level 7 is scale 1. Each new scale is stored in the shared data object and raised through
 * ViewScaleChangedEvent, and SetScaleValue performs the reverse mapping without echoing the
 * change. Canvas dimensions are captured on Loaded, and every ratio conversion depends on them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ArduinoVP.Events;

namespace ArduinoVP.CodeBlock.View
{
    /// <summary>
    /// ProgramPreviewCtrl.xaml 的互動邏輯
    /// </summary>
    public partial class ProgramPreviewCtrl : UserControl
    {
        #region Members

        /// <summary>
        /// Shared singleton whose CurrentBrivetorScale is written both by slider changes and by
        /// SetScaleValue.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public event EventHandler<RatioEventArgs> ViewBlockPositionChangedEvent;
        public event EventHandler<RatioEventArgs> ViewScaleChangedEvent;

        // Determine the move-block is dragging
        private bool mIsDragOverView = false;
        /// <summary>
        /// The rectangle's current size, used for hit testing on mouse down and for computing the
        /// movement limits.
        /// </summary>
        private double mMoveBlockWidth;
        private double mMoveBlockHeight;

        private double mCanvasWidth;
        private double mCanvasHeight;
        /// <summary>
        /// Where the press landed inside the rectangle; it is subtracted during a drag so the
        /// rectangle keeps the same grip point instead of jumping its corner to the cursor.
        /// </summary>
        private double mMoveOffsetX;
        private double mMoveOffsetY;

        /// <summary>
        /// Largest left and top values that keep the rectangle inside the canvas.
        /// </summary>
        private double mCanvasMaxMoveWidth;
        private double mCanvasMaxMoveHeight;

        /// <summary>
        /// Level 7 maps to scale 1, and level 10 maps to scale 2 (SCALE_LEVEL_MAX).
        /// </summary>
        private const double MAX_LEVEL = 10;
        private const double MIDDLE_LEVEL = 7;
        private const double SCALE_LEVEL_MIN = 0.4;
        private const double SCALE_LEVEL_MAX = 2;

        private bool mIsSkipScrollEvent = false;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramPreviewCtrl()
        {
            InitializeComponent();
        }

        public void SetSnapshot(ImageBrush ib)
        {
            overViewCanvas.Background = ib;
        }

        private void moveOverViewRect(MouseEventArgs e)
        {
            // Example: a press at (5,3) inside the rectangle followed by the mouse at (50,40) on
            // the canvas places the rectangle's top-left at (45,37).
            Point diffPos = e.GetPosition(overViewCanvas);
            var fMoveY = diffPos.Y - mMoveOffsetY;
            var fMoveX = diffPos.X - mMoveOffsetX;

            MoveOverViewRect(fMoveX, fMoveY, true);
        }

        public void MoveOverViewRectByRatio(double ratioX, double ratioY)
        {
            // Passes false so a position applied from outside is not reported back through
            // ViewBlockPositionChangedEvent.
            MoveOverViewRect(ratioX * mCanvasWidth, ratioY * mCanvasHeight, false);
        }

        /// <summary>
        /// Move view rect, if has overflow, set to max-value.
        /// </summary>
        /// <param name="moveX"></param>
        /// <param name="moveY"></param>
        /// <param name="isTriggerEvent"></param>
        public void MoveOverViewRect(double moveX, double moveY, bool isTriggerEvent)
        {
            // Example: with a maximum of 80, a request of 95 becomes 80, and a request of -4
            // becomes 0.
            if (moveY < 0)
                moveY = 0;
            else if (moveY > mCanvasMaxMoveHeight)
                moveY = mCanvasMaxMoveHeight;

            if (moveX < 0)
                moveX = 0;
            else if (moveX > mCanvasMaxMoveWidth)
                moveX = mCanvasMaxMoveWidth;

            Canvas.SetTop(overViewRect, moveY);
            Canvas.SetLeft(overViewRect, moveX);

            if (isTriggerEvent && ViewBlockPositionChangedEvent != null)
            {
                // Reports the top-left corner as canvas fractions, for example 30 on a width of
                // 150 gives 0.2.
                ViewBlockPositionChangedEvent.Invoke(this, new RatioEventArgs(moveX / mCanvasWidth, moveY / mCanvasHeight));
            }
        }

        private void overViewGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves the rectangle only while the left button is held and the press began inside
            // the rectangle.
            if (e.LeftButton == MouseButtonState.Pressed && mIsDragOverView == true)
            {
                moveOverViewRect(e);
            }
        }

        private void overViewGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mouseOffsetPosition = e.GetPosition(overViewRect);
                mMoveOffsetX = mouseOffsetPosition.X;
                mMoveOffsetY = mouseOffsetPosition.Y;

                // A press outside the rectangle still records the offset but does not start a
                // drag.
                if (mouseOffsetPosition.X >= 0 && mouseOffsetPosition.X < mMoveBlockWidth &&
                    mouseOffsetPosition.Y >= 0 && mouseOffsetPosition.Y < mMoveBlockHeight)
                {
                    mIsDragOverView = true;
                }
            }
        }

        private void overViewGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button release ends the drag.
            mIsDragOverView = false;
        }

        private void UpdateMoveBlockSize(double width, double height)
        {
            overViewRect.Width = width;
            overViewRect.Height = height;

            mMoveBlockWidth = width;
            mMoveBlockHeight = height;

            // Recomputed on every resize so later clamping uses the new size.
            mCanvasMaxMoveWidth = mCanvasWidth - mMoveBlockWidth;
            mCanvasMaxMoveHeight = mCanvasHeight - mMoveBlockHeight;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the canvas to the control; position and size ratios are computed against these
            // values.
            overViewCanvas.Width = this.ActualWidth;
            overViewCanvas.Height = this.ActualHeight;

            mCanvasWidth = this.ActualWidth;
            mCanvasHeight = this.ActualHeight;

            // Takes the rectangle's laid-out size as its starting size.
            UpdateMoveBlockSize(overViewRect.ActualWidth, overViewRect.ActualHeight);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Swallows the single event caused by SetScaleValue.
            if (mIsSkipScrollEvent)
            {
                mIsSkipScrollEvent = false;
                return;
            }

            if (ViewScaleChangedEvent != null)
            {
                double scaleScale = 1;

                // Example: level 8.5 gives 1 + 1.5/3 = 1.5, and level 3.5 gives 0.4 + 0.6 × 3.5/7
                // = 0.7.
                if (e.NewValue > MIDDLE_LEVEL)
                {
                    scaleScale = 1 + (SCALE_LEVEL_MAX - 1) * (e.NewValue - MIDDLE_LEVEL) / 3;
                }
                else if (e.NewValue < MIDDLE_LEVEL)
                {
                    scaleScale = SCALE_LEVEL_MIN + (1 - SCALE_LEVEL_MIN) * e.NewValue / MIDDLE_LEVEL;
                }

                // The shared scale is updated only when a handler is subscribed.
                gDataObj.CurrentBrivetorScale = scaleScale;
                ViewScaleChangedEvent.Invoke(this, new RatioEventArgs(scaleScale, scaleScale));
            }
        }

        public void SetScaleValue(double val)
        {
            double pos = 0;
            gDataObj.CurrentBrivetorScale = val;
            if (val > 1)
            {
                if (val >= SCALE_LEVEL_MAX)
                {
                    pos = MAX_LEVEL;
                }
                else
                {
                    // Inverse of the upper branch, for example scale 1.5 gives 7 + 0.5 × 3 = 8.5.
                    pos = MIDDLE_LEVEL + (val - 1) * 3 / 1;
                }
            }
            else if (val < 1)
            {
                if (val <= SCALE_LEVEL_MIN)
                {
                    pos = 0;
                }
                else
                {
                    // Inverse of the lower branch, for example scale 0.7 gives 0.3 × 7/0.6 = 3.5.
                    pos = (val - SCALE_LEVEL_MIN) * MIDDLE_LEVEL / (1 - SCALE_LEVEL_MIN);
                }
            }
            else
            {
                pos = MIDDLE_LEVEL;
            }

            // Setting the slider raises ValueChanged only when the value changes; this flag makes
            // that one event be swallowed so an externally set scale is not reported back as a
            // new scale.
            mIsSkipScrollEvent = mZoomSlider.Value != pos;
            mZoomSlider.Value = pos;
        }

        private void mBtnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            StepSlider(true);
        }

        private void mBtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            StepSlider(false);
        }

        private void StepSlider(bool isIncrease)
        {
            // Steps one level; the resulting ValueChanged event reports the new scale.
            double val = mZoomSlider.Value;
            if (isIncrease)
                val += 1;
            else
                val -= 1;

            // A value below Minimum becomes 0, and a value above Maximum becomes Maximum.
            if (val < mZoomSlider.Minimum)
                val = 0;
            else if (val > mZoomSlider.Maximum)
                val = mZoomSlider.Maximum;

            // Assigns the value only when it differs, so no redundant ValueChanged is raised.
            if (val != mZoomSlider.Value)
            {
                mZoomSlider.Value = val;
            }
        }

        public void SetViewRatio(double ratioW, double ratioH)
        {
            // Example: ratios 0.5 and 0.25 on a 200×100 canvas give a 100×25 rectangle.
            UpdateMoveBlockSize(ratioW * mCanvasWidth, ratioH * mCanvasHeight);
        }
    }
}
