/*
 * Shows a status message and a progress bar value in a window, and callers update both at once
 * through SetMessage.
 */
using CommUtil;
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.View {
    /// <summary>
    /// BrivetorBuildForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BrivetorBuildForm : Window {
        public BrivetorBuildForm() {
            this.InitializeComponent();
        }

        public void SetMessage(string msg, int percent) {
            mTxtMsg.Content = msg;
            mBar.Value = percent;
        }
    }
}
