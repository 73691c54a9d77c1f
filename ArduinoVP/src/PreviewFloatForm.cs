/*
 * Hosts a ProgramPreviewCtrl in a floating window. The main window pushes a canvas snapshot, the
 * scale and the viewport geometry into it. Position and scale changes made in the control are
 * passed back out through the form's own events, with the control kept as sender.
 */
namespace ArduinoVP
{
    using ArduinoVP.CodeBlock.View;
    using ArduinoVP.Events;
    using System;
    using System.Windows.Media;

    public class PreviewFloatForm : FloatForm
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the forwarding subscriptions stay
        /// valid.
        /// </summary>
        private ProgramPreviewCtrl mProgPrevCtrl;

        public event EventHandler<RatioEventArgs> ViewBlockPositionChangedEvent;
        public event EventHandler<RatioEventArgs> ViewScaleChangedEvent;

        public PreviewFloatForm()
        {
            mProgPrevCtrl = new ProgramPreviewCtrl();
            this.SetContent(this.mProgPrevCtrl);

            this.mProgPrevCtrl.ViewBlockPositionChangedEvent += new EventHandler<RatioEventArgs>(this.MProgPrevCtrl_ViewBlockPositionChangedEvent);
            this.mProgPrevCtrl.ViewScaleChangedEvent += new EventHandler<RatioEventArgs>(this.MProgPrevCtrl_ViewScaleChangedEvent);
        }

        private void MProgPrevCtrl_ViewScaleChangedEvent(object sender, RatioEventArgs e)
        {
            // The null check skips raising the event when nobody is subscribed.
            if (this.ViewScaleChangedEvent != null)
            {
                this.ViewScaleChangedEvent(sender, e);
            }
        }

        private void MProgPrevCtrl_ViewBlockPositionChangedEvent(object sender, RatioEventArgs e)
        {
            if (this.ViewBlockPositionChangedEvent != null)
            {
                this.ViewBlockPositionChangedEvent(sender, e);
            }
        }

        public void SetSnapshot(ImageBrush ib)
        {
            this.mProgPrevCtrl.SetSnapshot(ib);
        }

        public void SetPreviewInfo(double canvasWidth, double canvasHeight, double viewWidth, double viewHeight, double viewX, double viewY)
        {
            // Absolute sizes are turned into fractions of the canvas, so the preview doesn't
            // depend on its own pixel size. For example, a 2000x1000 canvas with a 500x250 view at
            // (1000,500) gives ratios 0.25 and 0.25, and a position of 0.5 and 0.5.
            double xRatio = viewWidth / canvasWidth;
            double yRatio = viewHeight / canvasHeight;
            this.mProgPrevCtrl.SetViewRatio(xRatio, yRatio);
            this.mProgPrevCtrl.MoveOverViewRectByRatio(viewX / canvasWidth, viewY / canvasHeight);
        }

        public void MoveOverViewRectByRatio(double ratioX, double ratioY)
        {
            this.mProgPrevCtrl.MoveOverViewRectByRatio(ratioX, ratioY);
        }

        public void SetScaleValue(double val)
        {
            this.mProgPrevCtrl.SetScaleValue(val);
        }
    }
}
