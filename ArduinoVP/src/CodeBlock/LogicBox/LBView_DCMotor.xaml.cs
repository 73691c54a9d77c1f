/*
 * Edits and stores a block that drives one motor. InitData reads a delay variable and a direction
 * from the logic box's key/value data and shows them in two combo boxes. DoValidation copies the
 * user's choices back into the properties, and SaveData writes them under the same two keys only
 * after validation passes. For code generation the block names FM_DCMotorRun as its process and
 * builds an FM_DCMotorInit call from the module index, the direction and the delay. Its source
 * preview adds no statements beyond an error comment.
 */
#define DEBUG
#define RELEASE

using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.Lang;
using NLog;
using System;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_DCMotor.xaml 的交互逻辑
    /// </summary>
    public partial class LBView_DCMotor : LBViewBase
    {
        // 為舊的 DC Motor block 支援 Tinker

        #region -- constant --

        public static readonly string KEY_DCMOTOR_DELAY = "LB_DCMOTOR_DELAY";
        public static readonly string KEY_DCMOTOR_DIRECTION = "LB_DCMOTOR_DIRECTION";

        #endregion

        #region -- public  --

        public VariableObj Delay { set; get; }

        /// <summary>
        /// Stored as the integer value of the enum and also used directly as the cmbDirection
        /// index, so the order of the enum members must match the order of the combo items.
        /// </summary>
        public MotorDirection Direction { set; get; }

        #endregion

        #region -- init --

        public LBView_DCMotor()
        {
            InitializeComponent();
            // Fills the delay combo with variable names during construction, so the list already
            // exists when InitData later selects Delay in it.
            UpdateVariable();
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null) return;

            mViewModel.Name = R.getStr("MW_DCMotor");

            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();
            AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
            AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);

            mViewModel.NodeFillBrush = gDataObj.Brush_Module;
            mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Module;
            titleControl.setTitleTextColor(gDataObj.Brush_TitleText_Module);
            titleControl.setTitleImg(gDataObj.IconTitleModule);
            this.Foreground = gDataObj.Brush_NodeText_Module;

            UpdateTitleInfo(false);
        }

        #endregion

        #region -- load / save / validation / variable  --

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.M_DC_MOTOR;
            // Delay may be null when the key is missing. GetZenveVo_Init reads Delay.IsConst
            // without a null check.
            Delay = mLogicBox.GetDataObject<VariableObj>(KEY_DCMOTOR_DELAY);
            // A missing key yields 0, which is the first MotorDirection member and the first combo
            // item.
            Direction = (MotorDirection)mLogicBox.GetDataInt(KEY_DCMOTOR_DIRECTION, 0);
            ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(Delay, cmbDelay);
            cmbDirection.SelectedIndex = (int)Direction;
        }

        public override bool SaveData()
        {
            bool isSuccess = base.SaveData();
            // If the base save fails, nothing is validated or written.
            if (!isSuccess) return isSuccess;

            isSuccess = DoValidation();
            if (isSuccess)
            {
                mLogicBox.SetDataObject<VariableObj>(KEY_DCMOTOR_DELAY, Delay);
                mLogicBox.SetDataInt(KEY_DCMOTOR_DIRECTION, (int)Direction);
            }

            return isSuccess;
        }

        protected override bool DoValidation()
        {
            bool isSuccess = base.DoValidation();

            if (isSuccess)
            {
                VariableObj tmp = Delay;
                // A local copy is passed because a property cannot be passed by ref. Delay is
                // replaced only when the box holds a usable Integer value, so bad input keeps the
                // previous Delay.
                isSuccess = gDataObj.GetVariableObjFromComboBox(cmbDelay, DataTypeEnum.Integer, ref tmp);
                if (isSuccess)
                {
                    Delay = tmp;
                }

                // Taken from the selected index without checking it. An unselected box gives -1
                // cast to MotorDirection.
                Direction = (MotorDirection)cmbDirection.SelectedIndex;
            }

            return isSuccess;
        }

        public override void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBox(cmbDelay);
        }

        #endregion

        #region -- Brivetor Code --

        public override string GetZenveVo_ProcessName()
        {
            return "FM_DCMotorRun";
        }

        public override string GetZenveVo_Init()
        {
            // With no task or module assigned, an empty statement is emitted instead of an init
            // call.
            if (TaskID == 0 || ModuleID == 0)
                return ";";

            // Example: with ModuleID 2, Direction 1 and a constant delay of "500", the result is
            // "FM_DCMotorInit(&gFCModule[1], 1, 500);". ModuleID is shifted down by one to index
            // the zero-based gFCModule array.
            string v = "10";   // default value
            // A constant that does not parse as an integer falls back to 10. A variable delay is
            // used by name only when its type is Integer; otherwise the default "10" stays.
            if (Delay.IsConst)
            {
                v = CommUtil.StringUtil.ParseInt32(Delay.Value, 10).ToString();
            } else {
                if (Delay.Type == DataTypeEnum.Integer)
                    v = Delay.GetCodeVariable();
            }

            // dir = 0/1/2

            return string.Format("FM_DCMotorInit(&gFCModule[{0}], {1}, {2});", ModuleID - 1, (int)Direction, v);
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph p = new Paragraph();

            // Validation also refreshes Delay and Direction from the combo boxes. On success the
            // paragraph is returned empty.
            if (!DoValidation())
            {
                AddSource_Comment(p, "//Setting Error!");
                return p;
            }

            return p;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            // The Python preview is the same paragraph with its semicolons removed.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }

        #endregion
    }
}
