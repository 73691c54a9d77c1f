/*
 * Backs the editor view of a loop logic box. It fills two combo boxes with integer variables, and
 * it loads and saves the loop variable and loop count through the logic box's keyed data store. It
 * also turns them into a C init call for the loop. InitData reads the stored objects and selects
 * them in the combo boxes. SaveData runs the base save, then DoValidation, and writes the values
 * back only when both succeed. GetZenveVo_Init builds an FM_LoopInit call, indexing gFCModule with
 * ModuleID - 1.
 */
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.Lang;
using CommUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace ArduinoVP.CodeBlock.LogicBox
{
    public partial class LBView_Loop_oldA : LBViewBase
    {
        /// <summary>
        /// InitData and SaveData both use these keys, so the loaded and stored data meet under the
        /// same strings.
        /// </summary>
        public static readonly string KEY_LOOP_COUNT = "LB_LOOP_COUNT";
        public static readonly string KEY_LOOP_VAR = "LB_LOOP_VAR";

        public VariableObj LoopVar { get; set; }

        public VariableObj LoopCount { get; set; }

        public LBView_Loop_oldA()
            : base()
        {
            InitializeComponent();

            // Filling the combo boxes here means their lists exist before InitData selects the
            // stored values in them.
            UpdateVariable();
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
            {
                return;
            }

            mViewModel.Name = R.getStr("MW_Loop");

            // Clearing first keeps a repeated call from duplicating connectors.
            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();

            AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
            AddOutputConnector(R.getStr("LB_Loop"), ConnectorDataType.TRUE);
            AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);

            UpdateTitleInfo(false);
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            this.LogicType = LogicBoxType.L_LOOP;

            LoopVar = mLogicBox.GetDataObject<VariableObj>(KEY_LOOP_VAR);
            LoopCount = mLogicBox.GetDataObject<VariableObj>(KEY_LOOP_COUNT);

            ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(LoopVar, this.cmbVar);

            CommonDataObj.CommonSetVarComboBox(LoopCount, this.cmbCount);
        }

        public override bool SaveData()
        {
            bool isOk = base.SaveData();
            if (!isOk)
            {
                return isOk;
            }

            // Validation reads the combo selections into LoopCount and LoopVar, so they are stored
            // only after being refreshed and accepted.
            isOk = DoValidation();
            if (isOk)
            {
                mLogicBox.SetDataObject(KEY_LOOP_VAR, this.LoopVar);

                mLogicBox.SetDataObject(KEY_LOOP_COUNT, this.LoopCount);
            }

            return isOk;
        }

        protected override bool DoValidation()
        {
            bool isOk = base.DoValidation();

            if (isOk)
            {
                VariableObj dataObj = this.LoopCount;
                // The count is checked first; if it fails, the loop variable combo box is not read
                // at all.
                isOk = gDataObj.GetVariableObjFromComboBox(this.cmbCount, DataTypeEnum.Integer, ref dataObj);
                if (isOk)
                {
                    this.LoopCount = dataObj;

                    //loop variable must be variable, but not the system variable
                    dataObj = LoopVar;
                    isOk = gDataObj.GetVariableObjFromComboBox(this.cmbVar, DataTypeEnum.Integer, ref dataObj);
                    if (isOk)
                    {
                        // An integer system variable is still rejected here, and the error mark
                        // goes on the variable combo box.
                        isOk &= !dataObj.IsSystemVar;

                        if (isOk)
                        {
                            LoopVar = dataObj;
                            CommonDataObj.ShowControlOK(this.cmbVar);
                        }
                        else
                        {
                            CommonDataObj.ShowControlError(this.cmbVar);
                        }
                    }
                }
            }

            return isOk;
        }

        public override void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBoxWithType(this.cmbCount, DataTypeEnum.Integer);

            gDataObj.FillVariableNameInComboBoxWithType(this.cmbVar, DataTypeEnum.Integer);
        }

        #region override method
        public override string GetZenveVo_ProcessName()
        {
            return "FM_LoopRun";
        }

        public override string GetZenveVo_Init()
        {
            // Without a task or module number there is no valid gFCModule index, so only an empty
            // statement is emitted.
            if (this.TaskID == 0 || this.ModuleID == 0)
            {
                return ";";
            }

            // A constant is parsed with a fallback of 1 ("abc" gives 1), an integer variable uses
            // its code name, and any other type keeps "1".
            String loopCount = "1";
            if (LoopCount.IsConst)
            {
                loopCount = CommUtil.StringUtil.ParseInt32(LoopCount.Value, 1).ToString();
            }
            else if (LoopCount.Type == DataTypeEnum.Integer)
            {
                loopCount = LoopCount.GetCodeVariable();
            }

            // The & prefix passes the variable's address to the generated call instead of its
            // value.
            String loopVarRef = "&" + LoopVar.GetCodeVariable();

            // Example: with ModuleID 3, a constant count of "5" and a variable whose code name is
            // i, this gives FM_LoopInit(&gFCModule[2],5,&i);.
            return String.Format("FM_LoopInit(&gFCModule[{0}],{1},{2});",
                                this.ModuleID - 1,
                                loopCount,
                                loopVarRef
                                );
        }

        public override Paragraph GetZenveVo_Source()
        {
            // This box has no preview text, so an empty paragraph is returned, and the Python
            // preview is derived from it.
            Paragraph sourceCode = new Paragraph();

            return sourceCode;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            return this.AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
        #endregion
    }
}
