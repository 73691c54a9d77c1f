/*
 * Edits one VariableObj as a row with name, type and value controls. ShowVariableObj fills the
 * controls from the object, while IsUpdateVariableFailed validates the name, normalises the value
 * and writes everything back, marking the row through IsError. The delete button removes the
 * variable from shared data and the row from its panel. System variables are shown but cannot be
 * edited or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ArduinoVP.CodeBlock.DataType;
using CommUtil;

namespace ArduinoVP.CodeBlock.View
{
    /// <summary>
    /// Interaction logic for VariableEditItem.xaml
    /// </summary>
    public partial class VariableEditItem : UserControl
    {
        private CommonDataObj gDataObj = CommonDataObj.GetInstance();
        private VariableObj mVarObj;
        private bool mIsError = false;
        /// <summary>
        /// Setting this also changes the row's look, through ShowControlError or ShowControlOK.
        /// </summary>
        public bool IsError
        {
            get
            {
                return mIsError;
            }
            set
            {
                mIsError = value;
                if (mIsError)
                    CommonDataObj.ShowControlError(this);
                else
                    CommonDataObj.ShowControlOK(this);
            }
        }

        //=================================================================
        // 生成 者 (C-tor)
        //-----------------------------------------------------------------
        public VariableEditItem()
        {
            InitializeComponent();
        }

        //=================================================================
        // 외부 필드 Accessor
        //-----------------------------------------------------------------
        public void SetVariableObj(VariableObj varObj)
        {
            mVarObj = varObj;
            ShowVariableObj();
        }

        //=================================================================
        // 공통 처리
        //-----------------------------------------------------------------
        private bool IsKeyWord(string name) {
            bool bRes = false;
            if (StringUtil.IsStrNull(name))
            {
                return bRes;
            }
            if (name.StartsWith("gFCT") || name.StartsWith("gFCM"))
            {
                bRes = true;
            }
            return bRes;
        }

        public bool IsUpdateVariableFailed() {
            // Starts as failed and is cleared only when all checks pass; on failure the variable
            // object is left unchanged.
            bool bRes = true;

            // Accepts only when an object is set, the name is non-empty, does not use a reserved
            // prefix and is not already taken according to IsVariableNameExist.
            if (mVarObj != null && !StringUtil.IsStrNull(txtName.Text) && !IsKeyWord(txtName.Text) && !gDataObj.IsVariableNameExist(txtName.Text, mVarObj))
            {
                mVarObj.Name = txtName.Text;
                // Combo index is the enum value minus one, the inverse of the mapping in
                // ShowVariableObj.
                mVarObj.Type = (DataTypeEnum) (this.cmbType.SelectedIndex + 1);

                // 값 转换为 数字，并 míng白处理。
                if (mVarObj.Type == DataTypeEnum.Integer)
                {
                    // Unparsable text becomes 0; the value is then clamped to the allowed range
                    // and written back to the text box, so the user sees the stored number.
                    int data = StringUtil.ParseInt32(txtValue.Text, 0);
                    if (data > VariableObj.MAX_INT_VALUE)
                        data = VariableObj.MAX_INT_VALUE;
                    else if (data < VariableObj.MIN_INT_VALUE)
                        data = VariableObj.MIN_INT_VALUE;

                    txtValue.Text = data.ToString();
                }
                // DoubleQuotation、Escape符处理
                else if (mVarObj.Type == DataTypeEnum.String && !StringUtil.IsStrNull(txtValue.Text))
                {
                    // Strips double quotes and backslashes, so a"b\c becomes abc.
                    txtValue.Text = txtValue.Text.Replace("\"", "").Replace("\\", "");
                }
                mVarObj.Value = txtValue.Text;
                bRes = false;
            }

            IsError = bRes;

            return bRes;
        }

        //=================================================================
        // UI 메서드
        //-----------------------------------------------------------------
        private void ShowVariableObj()
        {
            if (mVarObj == null)
                return;

            txtName.Text = mVarObj.Name;
            txtValue.Text = mVarObj.Value;

            // A type value outside the combo's range falls back to the first entry.
            int index = (int) (mVarObj.Type) - 1;
            if (index < 0)
                index = 0;
            else if (index >= cmbType.Items.Count)
                index = 0;

            this.cmbType.SelectedIndex = index;

            // System variables get every control disabled, including delete.
            SetEditable(!mVarObj.IsSystemVar);
        }

        //=================================================================
        // 이벤트 Handler
        //-----------------------------------------------------------------
        private void button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Removal happens only when the row sits directly in a StackPanel; otherwise neither
            // the data nor the UI changes.
            if (this.Parent != null)
            {
                StackPanel panel = this.Parent as StackPanel;
                if (panel != null)
                {
                    gDataObj.RemoveVariable(mVarObj);
                    panel.Children.Remove(this);
                }
            }
        }

        public void SetEditable(bool isEn)
        {
            btnDel.IsEnabled = isEn;
            txtName.IsEnabled = isEn;
            txtValue.IsEnabled = isEn;
            cmbType.IsEnabled = isEn;
        }
    }
}
