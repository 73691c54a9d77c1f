/*
 * Lets the user pick an arithmetic operator and two integer operands, plus an optional result
 * variable whose combo box is supplied from outside through CmbRes, and keeps those choices in an
 * ArithmeticItemDataObj. Assigning ArithmeticItemData pushes the stored values into the boxes
 * through SetItemValue, and CheckValidation reads them back into the same object. The constructor
 * fills the operand boxes before CmbRes can be set, so the result box is filled only when
 * UpdateVariable runs again after CmbRes is assigned.
 */
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.Events;
using CommUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// ArithmeticItem.xaml 的互動邏輯
    /// </summary>
    public partial class ArithmeticItem : UserControl, IUpdateVariable, ICheckValidation
    {
        private readonly CommonDataObj gDataObj = CommonDataObj.GetInstance();
	
		private ArithmeticItemDataObj mItemDataObj;
		/// <summary>
		/// Assigning the object already held does nothing; any other value replaces it and reloads
		/// the boxes, and a null value leaves the boxes as they are.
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

        private ComboBox mCmbRes;
        public ComboBox CmbRes {
            get {
                return mCmbRes;
            }
            set {
                mCmbRes = value;
            }
        }

		/// <summary>
		/// The operator index is the ArithmeticOp value cast to int, so the entries in cmbOp must
		/// follow the order of the enum.
		/// </summary>
		public void SetItemValue() {
            if(mItemDataObj != null) {
                if(mCmbRes != null) {
                    CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarRes, mCmbRes);
                }
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarA, cmbVarA);
                CommonDataObj.CommonSetVarComboBox(mItemDataObj.VarB, cmbVarB);
                cmbOp.SelectedIndex = (int)mItemDataObj.AOP;
            }
		}

        public bool mIsFirst = false;

        public event EventHandler DeleteEvent;
        /// <summary>
        /// Only raises DeleteEvent with this item as sender; taking the item off the screen is left
        /// to the handler.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e) {
            if (DeleteEvent != null) {
                DeleteEvent(this, new EventArgs());
            }
        }

		public ArithmeticItem() {
			mItemDataObj = new ArithmeticItemDataObj();
            InitializeComponent();
            UpdateVariable();
        }

		public void UpdateVariable() {
            if(mCmbRes != null) {
                gDataObj.FillVariableNameInComboBoxWithType(mCmbRes, DataTypeEnum.Integer, VariableRWType.Write); ;
            }
            gDataObj.FillVariableNameInComboBoxWithType(cmbVarA, DataTypeEnum.Integer);
            gDataObj.FillVariableNameInComboBoxWithType(cmbVarB, DataTypeEnum.Integer);
        }

        private static Brush BRUSH_ERROR = CommonDataObj.BRUSH_ERROR;
        private static Brush BRUSH_NORMAL = CommonDataObj.BRUSH_NORMAL;
        public bool CheckValidation() {
            bool vIsPass = false;

            // The result box is read only when one was supplied; otherwise VarRes keeps whatever
            // the data object already holds, and that value still decides the final check.
            mItemDataObj.AOP = (ArithmeticOp) cmbOp.SelectedIndex;

            if(mCmbRes != null) { 
                mItemDataObj.VarRes = mCmbRes.SelectedItem as VariableObj;
                if (mItemDataObj.VarRes == null) {
                    CommonDataObj.ShowControlError(mCmbRes);
                } else {
                    CommonDataObj.ShowControlOK(mCmbRes);
                }
            }

            VariableObj vVarObj = mItemDataObj.VarA;
            // The current VarA goes in by ref and is stored back only when the call reports
            // success; VarB is checked only after VarA passes.
            vIsPass = gDataObj.GetVariableObjFromComboBox(cmbVarA, DataTypeEnum.Integer, ref vVarObj);
            if (vIsPass) {
                mItemDataObj.VarA = vVarObj;

                vVarObj = mItemDataObj.VarB;
                vIsPass = gDataObj.GetVariableObjFromComboBox(cmbVarB, DataTypeEnum.Integer, ref vVarObj);
                if (vIsPass) {
                    mItemDataObj.VarB = vVarObj;
                }
            }

            vIsPass = vIsPass 
                    && mItemDataObj.VarRes != null 
                    && mItemDataObj.VarA != null 
                    && mItemDataObj.VarB != null
                    ;

            return vIsPass;
        }
    }
}
