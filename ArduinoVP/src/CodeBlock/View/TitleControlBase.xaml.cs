/*
 * Title bar for a node, showing a name, an image and an optional variable combo box. It raises
 * PlayEvent and CloneEvent from mouse-down on their buttons. Three right-clicks on the name, each
 * within half a second of the one before, open a tag dialog; a confirmed tag is stored in TagStr
 * and announced through SetTagEvent. Brushes and the variable list come from the shared
 * CommonDataObj singleton.
 */
namespace ArduinoVP.CodeBlock.View {
    using ArduinoVP.CodeBlock;
    using ArduinoVP.CodeBlock.DataType;
    using ArduinoVP.Events;
    using ArduinoVP.Properties;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// TitleControlBase.xaml 的互動邏輯
    /// </summary>
    public partial class TitleControlBase : UserControl {
        public event EventHandler PlayEvent;
        public event EventHandler CloneEvent;
        public event EventHandler<StringEventArgs> SetTagEvent;
        private VariableObj mVarObj;
        public string TagStr { get; set; }

        public TitleControlBase() {
            InitializeComponent();
            // The setting is only checked at construction; when it is false, the border keeps its
            // XAML background.
            if (Settings.Default.NodeTitleBackground) {
                this.viewBorder.Background = gDataObj.NodeTitleFillBrush;
            }
        }

        public void setFont(FontFamily ff) {
            this.cmbVar.FontFamily = ff;
        }

        public void setFontSize(double size) {
            this.cmbVar.FontSize = size;
        }

        public void setTitleImg(BitmapImage img) {
            this.titleImg.Source = img;
        }

        /// <summary>
        /// When shown, the combo box takes column 0 and the name border moves to column 1, and the
        /// combo box is filled with Integer variables of the Write kind. When hidden, the border
        /// spans both columns and covers the combo box's space.
        /// </summary>
        public void ShowVar(bool isShowVar) {
            if (isShowVar) {
                this.cmbVar.Visibility = System.Windows.Visibility.Visible;
                this.viewBorder.SetValue(Grid.ColumnProperty, 1);
                this.viewBorder.SetValue(Grid.ColumnSpanProperty, 1);
                gDataObj.FillVariableNameInComboBoxWithType(this.cmbVar, DataTypeEnum.Integer, VariableRWType.Write);
            } else {
                this.cmbVar.Visibility = System.Windows.Visibility.Hidden;
                this.viewBorder.SetValue(Grid.ColumnProperty, 0);
                this.viewBorder.SetValue(Grid.ColumnSpanProperty, 2);
            }
        }

        public ComboBox getCmbVar() {
            return cmbVar;
        }

        public void setTitle(string s) {
            this.viewName.Text = s;
        }

        public string getTitle() {
            return this.viewName.Text;
        }

        public void setVarObj(VariableObj v) {
            mVarObj = v;
            // The combo box is brought in line with the newly stored variable through the shared
            // helper.
            CommonDataObj.CommonSetVarComboBox(this.mVarObj, this.cmbVar);
        }

        public VariableObj getVarObj() {
            return mVarObj;
        }

        public virtual void setTitleTextColor(Brush b){
            this.Foreground = b;
        }

        #region event

        private void mBtnPlay_MouseDown(object sender, MouseButtonEventArgs e) {
            if (this.PlayEvent != null)
                PlayEvent.Invoke(sender, e);
        }

        private void mBtnClone_MouseDown(object sender, MouseButtonEventArgs e) {
            if (this.CloneEvent != null)
                CloneEvent.Invoke(sender, e);
        }

        /// <summary>
        /// State for counting a run of right-clicks; DateTime ticks are 100 ns, so the 5000000 used
        /// below equals 0.5 s.
        /// </summary>
        private long mLastClickTick = 0;
        private int mContinueClick = 0;

        private void viewName_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            long nowTick = DateTime.Now.Ticks;
            // The gap is measured from the previous click, not from the first one: clicks at 0,
            // 0.4 and 0.8 s count 1, 2 and 3. A fourth quick click makes the count 4, so the
            // dialog opens only once per run.
            if (nowTick - 5000000L > mLastClickTick)
                mContinueClick = 1;
            else {
                mContinueClick++;
                if (mContinueClick == 3) {
                    TagInputForm dlg = new TagInputForm();
                    dlg.TagStr = TagStr;
                    bool? result = dlg.ShowDialog();
                    if (result != null && result.Value) {
                        // With no subscriber to SetTagEvent, the text entered in the dialog is
                        // discarded and TagStr keeps its old value.
                        if (this.SetTagEvent != null) {
                            this.TagStr = dlg.TagStr;
                            this.SetTagEvent.Invoke(this, new StringEventArgs(this.TagStr));
                        }
                    }
                }
            }
            // The stored time is taken before the modal dialog opens, so time spent in the dialog
            // counts toward the next click's gap.
            mLastClickTick = nowTick;
         
        }
        #endregion

        /// <summary>
        /// Static, so every title control shares the same singleton.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
    }
}
