/*
 * Base user control that provides a title bar above a single content host, used by windows such as
 * BrivetorProgramWindow through SetContent. The title text and the visibility flag are kept in
 * fields, and UpdateTitle copies them onto the title panel and label.
 */
namespace ArduinoVP.CodeBlock.View {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// BrivetorWindow.xaml 的互動邏輯
    /// </summary>
    public partial class BrivetorWindow : UserControl {
        private string mTitleText = "";
        private bool mIsShowTitle = true;

        public BrivetorWindow() {
            InitializeComponent();
            titleText.Foreground = CommonDataObj.GetInstance().Brush_BrivetorWinTitle;
        }

        public string TitleText {
            get {
                return mTitleText;
            }
            set {
                this.mTitleText = value;
                this.UpdateTitle();
            }
        }

        public bool IsShowTitile {
            get {
                return mIsShowTitle;
            }
            set {
                // The setter refreshes only when the value actually changes, whereas setting
                // TitleText always refreshes.
                if(mIsShowTitle!=value){
                    mIsShowTitle = value;
                    this.UpdateTitle();
                }
            }
        }

        /// <summary>
        /// Both fields are set first so that the title is refreshed only once.
        /// </summary>
        public void UpdateTitle(bool isShow, string title) {
            mTitleText = title;
            mIsShowTitle = isShow;
            this.UpdateTitle();
        }

        private void UpdateTitle() {
            if (mIsShowTitle) {
                titlePanel.Visibility = Visibility.Visible;
                titleText.Content = this.mTitleText;
            }else{
                // When the title is hidden the label text is left alone; the stored text is
                // written to it the next time the title is shown.
                titlePanel.Visibility = Visibility.Collapsed;
            }
        }

        public void SetContent(UIElement uiElm) {
            // The host is cleared first, so it holds at most one child at a time.
            this.brivetorContent.Children.Clear();
            this.brivetorContent.Children.Add(uiElm);
        }

        private void TitleBar_OnMouseUp(object sender, MouseButtonEventArgs e) {
        }

    }
}
