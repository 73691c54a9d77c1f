/*
 * Offers the same arithmetic choices as ArithmeticItem, but its result combo box is part of its
 * own layout, so the result, both operands and the operator are all loaded and validated here. The
 * constructor fills the three boxes with the Integer type filter, adding the Write filter for the
 * result box. It then takes the delete button out of the grid, so this item shows no delete
 * control.
 */
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.Events;
using CommUtil;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// ArithmeticItemMulti.xaml 的互動邏輯
    /// </summary>
    public partial class ArithmeticItemMulti : UserControl, IUpdateVariable, ICheckValidation
    {
        private readonly CommonDataObj gDataObj = CommonDataObj.GetInstance();
	
		private ArithmeticItemDataObj mItemDataObj;
		/// <summary>
		/// Reassigning the object already held skips the reload; a new object is pushed into the
		/// three boxes and the operator list.
		/// </summary>
		public ArithmeticItemDataObj ArithmeticItemData {
			get{
				return mItemDataObj;
			}
			set{
				if(mItemDataObj == value){
					return;
				}
				mItemDataObj = value;
                SetItemValue();
			}
		}

		public void SetItemValue() {
            if(mItemDataObj != null) {
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarRes, cmbRes);
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarA, cmbVarA);
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarB, cmbVarB);
                // This works only while the cmbOp entries follow the order of the ArithmeticOp
                // values.
                cmbOp.SelectedIndex = (int)mItemDataObj.AOP;
            }
		}

        public bool mIsFirst = false;

        public event EventHandler DeleteEvent;
        private void btnDel_Click(object sender, RoutedEventArgs e) {
            if (DeleteEvent != null) {
                DeleteEvent(this, new EventArgs());
            }
        }

		public ArithmeticItemMulti() {
			mItemDataObj = new ArithmeticItemDataObj();
            InitializeComponent();
            UpdateVariable();

            // This runs after InitializeComponent, so the button exists in the grid before it is
            // removed, and btnDel_Click can no longer be triggered from the screen.
            mItemGrid.Children.Remove(btnDel);
        }

		public void UpdateVariable() {
            gDataObj.FillVariableNameInComboBoxWithType(cmbRes, DataTypeEnum.Integer, VariableRWType.Write); ;
            gDataObj.FillVariableNameInComboBoxWithType(cmbVarA, DataTypeEnum.Integer);
            gDataObj.FillVariableNameInComboBoxWithType(cmbVarB, DataTypeEnum.Integer);
        }

        private static Brush BRUSH_ERROR = CommonDataObj.BRUSH_ERROR;
        private static Brush BRUSH_NORMAL = CommonDataObj.BRUSH_NORMAL;
        public bool CheckValidation() {
            bool vIsPass = false;

            mItemDataObj.AOP = (ArithmeticOp) cmbOp.SelectedIndex;

            // A missing result selection marks the box but does not skip the operand checks that
            // follow.
            mItemDataObj.VarRes = cmbRes.SelectedItem as VariableObj;
            if (mItemDataObj.VarRes == null) {
                CommonDataObj.ShowControlError(cmbRes);
            } else {
                CommonDataObj.ShowControlOK(cmbRes);
            }

            VariableObj vVarObj = mItemDataObj.VarA;
            vIsPass = gDataObj.GetVariableObjFromComboBox(cmbVarA, DataTypeEnum.Integer, ref vVarObj);
            if (vIsPass) {
                mItemDataObj.VarA = vVarObj;

                vVarObj = mItemDataObj.VarB;
                vIsPass = gDataObj.GetVariableObjFromComboBox(cmbVarB, DataTypeEnum.Integer, ref vVarObj);
                if (vIsPass) {
                    mItemDataObj.VarB = vVarObj;
                }
            }

            // Passes only when both operand reads succeeded and all three variables are set; for
            // example, a chosen result with an invalid VarA returns false.
            vIsPass = vIsPass 
                    && mItemDataObj.VarRes != null 
                    && mItemDataObj.VarA != null 
                    && mItemDataObj.VarB != null
                    ;

            return vIsPass;
        }
    }
}
