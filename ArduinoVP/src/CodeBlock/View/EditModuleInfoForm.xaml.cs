/*
 * Dialog for renaming, redescribing or deleting a module. The caller sets ModuleName and
 * ModuleDescription before showing it, then reads them and IsDelete after it closes. OK closes
 * with true only when StringUtil.IsStrNull is false for the name and the name is unchanged or not
 * used by another module. Delete always closes with false and sets IsDelete only if confirmed.
 */
using ArduinoVP.Lang;
using CommUtil;
using System.Windows;

namespace ArduinoVP.CodeBlock.View {
    /// <summary>
    /// EditModuleInfoForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EditModuleInfoForm : Window {
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public string ModuleName { get; set; }
        public string ModuleDescription { get; set; }
        public bool IsDelete { get; set; }

        public EditModuleInfoForm() {
            this.InitializeComponent();
        }

        private void btnDel_Click(object sender, RoutedEventArgs e) {
            if (MessageBox.Show(R.getStr("MW_DelModuleConfirm"), string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                this.IsDelete = true;
            }
            this.DialogResult = false;
        }

        private void button_Click(object sender, RoutedEventArgs e) {
            if (StringUtil.IsStrNull(mTxtName.Text)) {
                MessageBox.Show(R.getStr("MW_ERR_ModuleNameEmpty"));
                return;
            }
            // Comparing with the original name lets an unchanged name pass even though it already
            // exists.
            if (!mTxtName.Text.Equals(this.ModuleName) && gDataObj.IsModuleNameExist(mTxtName.Text)) {
                MessageBox.Show(R.getStr("MW_ERR_ModuleNameExist"));
                return;
            }
            this.ModuleName = mTxtName.Text;
            this.ModuleDescription = mTxtDescription.Text;
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            mTxtName.Text = ModuleName;
            mTxtDescription.Text = ModuleDescription;
        }
    }
}
