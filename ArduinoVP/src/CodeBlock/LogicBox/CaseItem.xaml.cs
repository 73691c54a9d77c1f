/*
 * Edits the label of one switch case as free text and keeps it in a CaseItemDataObj together with
 * a LogicBoxManager. The manager passed to SetLogicBoxManager is remembered, so a data object
 * assigned later through CaseItemData also receives it. This is needed because that property is
 * not serialized.
 */
using ArduinoVP.Events;
using CommUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// CaseItem.xaml 的互動邏輯
    /// </summary>
    public partial class CaseItem : UserControl, IUpdateVariable, ICheckValidation
    {
        private readonly CommonDataObj gDataObj = CommonDataObj.GetInstance();

        private CaseItemDataObj mItemDataObj;
        public CaseItemDataObj CaseItemData {
            get {
                return mItemDataObj;
            }
            set {
                if (mItemDataObj == value) {
                    return;
                }
                mItemDataObj = value;
                SetItemValue();

                // Reapplies the remembered manager, because a replacement object, such as one
                // restored from JSON, arrives without one.
                if (mLBMgr != null) {
                    mItemDataObj.LBManager = mLBMgr;
                }
            }
        }

		public void SetItemValue() {
            if(mItemDataObj != null) {
                txtCaseValue.Text = mItemDataObj.CaseValue;
            }
		}

        public CaseItem() {
            mItemDataObj = new CaseItemDataObj();
            InitializeComponent();
            UpdateVariable();
        }

        private LogicBoxManager mLBMgr = null;
        public void SetLogicBoxManager(LogicBoxManager lbMgr) {
            mItemDataObj.LBManager = lbMgr;
            mLBMgr = lbMgr;
        }

        public event EventHandler<ObjectEventArgs> DeleteEvent;
        private void btnDel_MouseDown(object sender, MouseButtonEventArgs e) {
            if (DeleteEvent != null) {
                // The sender is the clicked control, not this item; the item itself travels in the
                // event arguments.
                DeleteEvent(sender, new ObjectEventArgs(this));
            }
        }

        public void UpdateVariable() {
			//do nothing
        }

        public bool CheckValidation() {
            // The text is copied into the data object before it is tested, so a rejected value is
            // stored as well.
            mItemDataObj.CaseValue = txtCaseValue.Text;
            bool vRet = !StringUtil.IsStrNull(mItemDataObj.CaseValue);

            if (vRet) {
                CommonDataObj.ShowControlOK(txtCaseValue);
            } else {
                CommonDataObj.ShowControlError(txtCaseValue);
            }
            return vRet;
        }
    }
}
