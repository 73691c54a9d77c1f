/*
 * Displays generated C code in a rich text box, replacing the earlier content with a single
 * paragraph. ShowCCode can be called from any thread, because off the UI thread it calls itself
 * again through the box's dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Documents;

namespace ArduinoVP.CodeBlock.View {
    /// <summary>
    /// CodeForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CodeForm : Window {
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public delegate void MyInvoke();

        public delegate void StringArgReturningVoidDelegate(Paragraph paragraph);

        public CodeForm() {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        public void ShowCCode(Paragraph paragraph) {
            // WPF controls may only be touched on their dispatcher thread, and Invoke blocks the
            // caller until the UI thread has added the paragraph.
            if (mTxtBox.Dispatcher.Thread == Thread.CurrentThread) {
                mTxtBox.Document.Blocks.Clear();
                myFlowDoc.Blocks.Add(paragraph);
            } else {
                var d = new StringArgReturningVoidDelegate(ShowCCode);
                mTxtBox.Dispatcher.Invoke(d, paragraph);
            }
        }
    }
}
