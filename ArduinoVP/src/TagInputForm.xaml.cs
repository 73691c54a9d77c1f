/*
 * Dialog that preloads TagStr into the text box on load and, when the button is clicked, stores
 * the edited text back in TagStr and closes returning true.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace ArduinoVP
{
    /// <summary>
    /// TagInputForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TagInputForm : Window
    {
        public string TagStr { get; set; }
        public TagInputForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Callers must set TagStr before showing the window to prefill the box.
            mTxtTag.Text = TagStr;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void mBtnLogin_Click(object sender, RoutedEventArgs e)
        {
            TagStr = mTxtTag.Text;
            DialogResult = true;
        }
    }
}
