/*
 * Lets the user pick the Arduino IDE folder and keeps it in the application settings. The current
 * path is shown when the window loads. The folder dialog opens at that path. A new choice is
 * stored and shown only if the folder contains arduino_debug.exe; otherwise a localized error
 * message appears.
 */
using ArduinoVP.Lang;
using CommUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace ArduinoVP.CodeBlock.View
{
    public partial class UserCodeSettingForm : Window
    {
        // データ
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public UserCodeSettingForm()
        {
            InitializeComponent();
        }

        //! フォームロード
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mArduinoPath.Content = Properties.Settings.Default.ArduinoIDEPath;
        }

        //! フォルダ選択ボタン押下
        private void Button_Folder_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // 現在設定されているArduinoIDEのパス設定
                if(!StringUtil.IsStrNull(Properties.Settings.Default.ArduinoIDEPath))
                {
                    // Opens the dialog at the configured folder; when StringUtil.IsStrNull reports
                    // the setting empty, the dialog keeps its default start.
                    folderDialog.SelectedPath = Properties.Settings.Default.ArduinoIDEPath;
                }
                // フォルダ追加は非表示
                folderDialog.ShowNewFolderButton = false;
                // Blocks until the dialog closes; Cancel leaves both setting and label unchanged.
                System.Windows.Forms.DialogResult dialogResult = folderDialog.ShowDialog();
                // フォルダ選択時
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // フォルダの中に arduino_debug.exe が含まれているかを確認
                    if(ValidateArduinoIDEFolder(folderDialog.SelectedPath))
                    {
                        // 設定値を更新
                        Properties.Settings.Default.ArduinoIDEPath = folderDialog.SelectedPath;
                        // The label is read back from the setting, so the display matches the
                        // stored value.
                        mArduinoPath.Content = Properties.Settings.Default.ArduinoIDEPath;
                    }
                    else
                    {
                        // 間違ったフォルダが選択されました
                        MessageBox.Show(R.getStr("LB_UserCode_WrongFolder"));
                    }
                }
            }
        }

        //! フォルダの中にArduinoIDEに含まれるはずのファイルが存在することを確認する
        private bool ValidateArduinoIDEFolder(string folder)
        {
            // Example: "C:\arduino" becomes "C:\arduino\arduino_debug.exe". Only this one file's
            // existence decides validity.
            string exePath = folder + "\\arduino_debug.exe";
            return File.Exists(exePath);
        }

        //! フォームを閉じたとき
        private void Window_Closed(object sender, EventArgs e)
        {
        }
    }
}
