/*
 * Displays an image that grows by three pixels on hover and dims while pressed. Mouse handlers set
 * one-shot flags and call UpdateView, which applies each set flag and clears it, so one call
 * handles any mix of flags. The ImgSource dependency property pushes its value into the inner
 * image both from its setter and from its change callback, so a binding also updates the image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ArduinoVP.CodeBlock.View {
    public partial class BrivetorImgButton : UserControl {
        public static readonly DependencyProperty ImgSourceProperty = DependencyProperty.Register("ImgSource", typeof(ImageSource), typeof(BrivetorImgButton),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(ImgSource_PropertyChanged)));
        private static int EXPAND_SIZE = 3;

        private bool mIsExpand;
        private bool mIsNormal;
        private bool mIsTransparent;
        private bool mIsMask;

        /// <summary>
        /// Size saved on hover and restored on leave; zero means no hover has been seen yet, so a
        /// leave before any enter keeps the current size.
        /// </summary>
        private double mOrigWidth;
        private double mOrigHeight;

        public BrivetorImgButton() {
            this.InitializeComponent();
        }

        private void UpdateView() {
            if (mIsExpand) {
                mIsExpand = false;
                // The size is saved before growing: 40x40 becomes 43x43 on enter, and 40x40 comes
                // back on leave.
                mOrigWidth = Width;
                mOrigHeight = Height;
                this.Width += EXPAND_SIZE;
                this.Height += EXPAND_SIZE;
            }
            if (mIsNormal) {
                mIsNormal = false;
                if (mOrigWidth != 0) {
                    this.Width = mOrigWidth;
                    this.Height = mOrigHeight;
                }
            }
            if (mIsTransparent) {
                mIsTransparent = false;
                Opacity = 0.5;
            }
            // Checked after the transparent flag, so if both are set in one call the opacity ends
            // at 1.
            if (mIsMask) {
                mIsMask = false;
                Opacity = 1;
            }
        }

        public ImageSource ImgSource {
            get { return mBtnPlay.Source; }
            // Setting the property fires the callback, which shows the image; so does a binding.
            set {
                SetValue(ImgSourceProperty, value);
                mBtnPlay.Source = value;
            }
        }
        /// <summary>
        /// A value that is not an ImageSource clears the image, because the as cast yields null.
        /// </summary>
        private static void ImgSource_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Model자체가 바뀔 일은 없음.
            BrivetorImgButton control = d as BrivetorImgButton;
            if (control == null) {
                return;
            }
            control.mBtnPlay.Source = e.NewValue as ImageSource;
        }

        /// <summary>
        /// Entering both enlarges the image and resets the opacity to full.
        /// </summary>
        private void mBtnPlay_MouseEnter(object sender, MouseEventArgs e) {
            mIsExpand = true;
            mIsMask = true;
            UpdateView();
        }

        private void mBtnPlay_MouseLeave(object sender, MouseEventArgs e) {
            mIsNormal = true;
            mIsMask = true;
            UpdateView();
        }

        private void mBtnPlay_MouseUp(object sender, MouseButtonEventArgs e) {
            mIsMask = true;
            UpdateView();
        }

        /// <summary>
        /// Pressing only dims the image; releasing or leaving restores the opacity to 1.
        /// </summary>
        private void mBtnPlay_MouseDown(object sender, MouseButtonEventArgs e) {
            mIsTransparent = true;
            UpdateView();
        }
    }
}
