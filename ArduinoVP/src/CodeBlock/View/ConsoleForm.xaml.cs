/*
 * Shows data received from the Arduino communication manager as ASCII text and sends typed console
 * input back through it. The window subscribes to the read event when loaded and unsubscribes when
 * closing, so the shared manager stops calling a closed window. Each received chunk is appended on
 * the UI thread, older lines are trimmed to keep about a thousand, and the view follows the newest
 * text while auto scroll is checked, a choice stored in application settings.
 */
using ArduinoVP.Events;
using ArduinoVP.Properties;
using System;
using System.Text;
using System.Windows;

namespace ArduinoVP.CodeBlock.View {
    /// <summary>
    /// ConsoleForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConsoleForm : Window {
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
        private static int MAX_TEXT_BUFFER_LINE = 1000;

        public ConsoleForm() {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            chkAutoScroll.IsChecked = Settings.Default.IsConsoleAutoScroll;
            if (gDataObj.ArduinoCommMgr != null) {
                gDataObj.ArduinoCommMgr.ArduinoReadEvent += new ArduinoReadEventHandler(ArduinoCommMgr_ArduinoReadEvent);
            }
        }

        /// <summary>
        /// The event may be raised outside the UI thread, so all text work runs through the
        /// application dispatcher with a blocking Invoke.
        /// </summary>
        private void ArduinoCommMgr_ArduinoReadEvent(object sender, BytesEventArgs e) {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                int oldLen = mTxtBox.Text.Length;
                int nCurLine = mTxtBox.LineCount;

                mTxtBox.AppendText(Encoding.ASCII.GetString(e.Data));
                // With 1005 lines, the lengths of the first five lines are summed and that many
                // characters are cut from the front of the text.
                if (mTxtBox.LineCount > MAX_TEXT_BUFFER_LINE) {
                    int len = 0;
                    int nDeleteLines = mTxtBox.LineCount - MAX_TEXT_BUFFER_LINE;
                    for (int i = 0; i < nDeleteLines; i++) {
                        len += mTxtBox.GetLineLength(i);
                    }
                    mTxtBox.Text = mTxtBox.Text.Substring(len);
                }
                if (chkAutoScroll.IsChecked.HasValue) {
                    if (chkAutoScroll.IsChecked.Value) {
                        if (oldLen == 0) {
                            mTxtBox.Focus();
                        }
                        int newLen = mTxtBox.Text.Length;
                        mTxtBox.Select(newLen, 1);

                        // Scrolls only when the window itself isn't focused and new lines arrived,
                        // and any exception from ScrollToLine is ignored.
                        if (!this.IsFocused && nCurLine != mTxtBox.LineCount) {
                            try {
                                mTxtBox.ScrollToLine(mTxtBox.LineCount - 1);
                            } catch (Exception) {
                            }
                        }
                    }
                }
            }));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (gDataObj.ArduinoCommMgr != null) {
                // A new delegate for the same method and instance compares equal, so this removes
                // the handler added on load.
                gDataObj.ArduinoCommMgr.ArduinoReadEvent -= new ArduinoReadEventHandler(ArduinoCommMgr_ArduinoReadEvent);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e) {
            mTxtBox.Clear();
        }

        private void chkAutoScroll_Click(object sender, RoutedEventArgs e) {
            // A null check state counts as off, and the setting and caret change only when the
            // value differs from the stored one.
            bool bScroll = chkAutoScroll.IsChecked.HasValue ? chkAutoScroll.IsChecked.Value : false;
            if (bScroll != Settings.Default.IsConsoleAutoScroll) {
                Settings.Default.IsConsoleAutoScroll = bScroll;
                mTxtBox.Focus();
                mTxtBox.Select(mTxtBox.Text.Length, 0);
            }
        }

        private void btnSendInput_Click(object sender, RoutedEventArgs e) {
            // Nothing is sent or echoed when no manager exists.
            if (gDataObj.ArduinoCommMgr == null) return;
            gDataObj.ArduinoCommMgr.SendConsoleInputPacket(txtConsoleInput.Text);
            mTxtBox.AppendText(String.Format("Console Input --> {0}\n", txtConsoleInput.Text));
            showLastLine();
        }

        private void showLastLine() {
            if (!this.IsFocused) {
                try {
                    mTxtBox.ScrollToLine(mTxtBox.LineCount - 1);
                } catch (Exception) {
                }
            }
        }
    }
}
