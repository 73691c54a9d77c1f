/*
 * A user control that edits one condition: two variable combo boxes, an operator combo and a link
 * combo, backed by a ConditionItemDataObj. Assigning ConditionItemData pushes the object's values
 * into the combos and hides gridOP for the item whose Index is 0. CheckValidation works the other
 * way, writing the combo selections back into the data object and returning false when either
 * variable is invalid. The delete button only raises DeleteEvent, leaving removal to the
 * subscriber.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.CodeBlock.View;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// ConditionItem.xaml 的互動邏輯
    /// </summary>
    public partial class ConditionItem : UserControl, IUpdateVariable, ICheckValidation
    {
        private CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public ConditionItem()
        {
            // Created before any assignment so CheckValidation and SetItemValue have an object
            // even if ConditionItemData is never set.
            mItemDataObj = new ConditionItemDataObj();
            InitializeComponent();

            // Runs after InitializeComponent because cmbVarA and cmbVarB only exist once the XAML
            // is loaded.
            UpdateVariable();
        }

        public bool mIsFirst = false;
        public bool IsFirstCondition
        {
            get
            {
                return mIsFirst;
            }
            set
            {
                mIsFirst = value;

                // Hidden, unlike Collapsed, still reserves gridOP's layout space.
                if (mIsFirst)
                    gridOP.Visibility = Visibility.Hidden;
                else
                    gridOP.Visibility = Visibility.Visible;
            }
        }

        private ConditionItemDataObj mItemDataObj;

        public ConditionItemDataObj ConditionItemData
        {
            get
            {
                return mItemDataObj;
            }
            set
            {
                // Reassigning the same object is ignored, so the combos are not reset to its
                // values.
                if (mItemDataObj == value)
                    return;

                mItemDataObj = value;
                // Index 0 marks the first condition; Index 2, for example, leaves gridOP visible.
                this.IsFirstCondition = (mItemDataObj.Index == 0);
                SetItemValue();
            }
        }

        public void SetItemValue()
        {
            if (mItemDataObj != null)
            {
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarA, cmbVarA);
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarB, cmbVarB);
                // The enum's numeric value is used directly as the combo index, so enum order must
                // match the combo item order.
                cmbOp.SelectedIndex = (int)mItemDataObj.OP;
                cmbLink.SelectedIndex = (int)mItemDataObj.Link;
            }
        }

        public event EventHandler DeleteEvent;
        private void btnDel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DeleteEvent != null)
                this.DeleteEvent(this, new EventArgs());
        }

        #region IUpdateVariable Members

        public void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBox(cmbVarA);
            gDataObj.FillVariableNameInComboBox(cmbVarB);
        }

        #endregion

        #region ICheckValidation Members

        private static System.Windows.Media.Brush BRUSH_ERROR = CommonDataObj.BRUSH_ERROR;
        private static System.Windows.Media.Brush BRUSH_NORMAL = CommonDataObj.BRUSH_NORMAL;

        public bool CheckValidation()
        {
            bool res = false;            
            // OP and Link are stored before any check, so they are saved even when validation
            // fails.
            mItemDataObj.OP = (ConditionOP)cmbOp.SelectedIndex;
            mItemDataObj.Link = (ConditionLink)cmbLink.SelectedIndex;

            #region Check cmbVarA by comboBox
            // No selection gives -1, which marks the combo as an error and fails at once.
            if (cmbVarA.SelectedIndex < 0)
            {
                CommonDataObj.ShowControlError(cmbVarA);
                return res;
            }
            else
                CommonDataObj.ShowControlOK(cmbVarA);

            // A selected item that is not a VariableObj gives null here and fails validation
            // without marking the combo.
            mItemDataObj.VarA = cmbVarA.SelectedItem as VariableObj;
            if (mItemDataObj.VarA == null)
                return res;
            #endregion

            #region Check cmbVarB by comboBox
            // VarB is seeded with its current value, passed by ref along with VarA's type, and
            // stored back only when the call reports success.
            VariableObj varReturn = mItemDataObj.VarB;
            res = 
            
            gDataObj.GetVariableObjFromComboBox(cmbVarB, mItemDataObj.VarA.Type, ref(varReturn));

            if (res)
            {                
                mItemDataObj.VarB = varReturn;
            }
            #endregion

            return res;
        }

        #endregion
    }
}
