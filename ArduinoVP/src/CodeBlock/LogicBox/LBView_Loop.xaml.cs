/*
 * Configures a counted loop block with a Do input and Loop and Next outputs, and generates its
 * init call, C-style source and Python source. The count comes from cmbCount, which lists integer
 * variables plus an endless constant of -1 at index 0. The counter comes from the title control's
 * combo box, which lists writable integer variables; validation refuses system variables. InitData
 * loads both and creates a uniquely named counter when none is stored. DoValidation copies the
 * combo choices back into LoopVar and LoopCount before they are saved or turned into code.
 */
using ArduinoVP.Lang;
using CommUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace ArduinoVP.CodeBlock.LogicBox
{
    using DataType;

    /// <summary>
    /// Normal Loop
    /// </summary>
    public partial class LBView_Loop : LBViewBase
    {
        public static readonly String KEY_LOOP_COUNT = "LB_LOOP_COUNT";
        public static readonly String KEY_LOOP_VAR = "LB_LOOP_VAR";

        VariableObj mConst_Endless;

        /// <summary>
        /// Shared by all loop blocks and never reset, so auto-created counter names keep rising; it
        /// also advances past names that are already taken.
        /// </summary>
        private static int AUTO_LOOP_ID = 1;

        public VariableObj LoopVar { get; set; }
        public VariableObj LoopCount { get; set; }

        /// <summary>
        /// Taken from the title control in InitNodeView and InitData and null before either runs.
        /// </summary>
        ComboBox CmbRes = null;

        public LBView_Loop()
        {
            InitializeComponent();
            // -1 is the endless value: the Python form emits while True for it.
            mConst_Endless = gDataObj.CreateConstVariable_Int(R.getStr("LoopEndless"), -1);
            UpdateVariable();
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null) return;

            CmbRes = this.titleControl.getCmbVar();

            InitNodeViewStyle_Structure("MW_Loop");
            AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
            AddOutputConnector(R.getStr("LB_Loop"), ConnectorDataType.TRUE);
            AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);
            this.CmbRes = this.titleControl.getCmbVar();
            this.LogicType = LogicBoxType.L_LOOP;

            LoopVar = mLogicBox.GetDataObject<VariableObj>(KEY_LOOP_VAR);
            LoopCount = mLogicBox.GetDataObject<VariableObj>(KEY_LOOP_COUNT);

            // Probes LOP_001, LOP_002 and so on until no variable has the name; for example, with
            // LOP_001 taken and the counter at 1, LOP_002 is used. The new variable is then
            // published through UpdateAllVariable and UpdateVariable so CmbRes can list it.
            if (LoopVar == null)
            {
                String name = "";
                VariableObj var = null;
                do
                {
                    name = String.Format("LOP_{0:000}", AUTO_LOOP_ID++);
                    var = gDataObj.GetVariable(name);
                }
                while (var != null);

                var = gDataObj.createNewVarObj();
                var.Name = name;        //Name is type
                gDataObj.UpdateAllVariable();
                this.UpdateVariable(); 
                if (var != null) LoopVar = var;
            }

            ShowContent();
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(LoopVar, CmbRes);
            CommonDataObj.CommonSetVarComboBox(LoopCount, cmbCount);

            // Runs after the value is shown because it only acts when no item got selected.
            FixComboBoxMappingConst(cmbCount);
        }

        public override bool SaveData()
        {
            bool isOK = base.SaveData();
            if (!isOK) return isOK;

            isOK = DoValidation();
            if (isOK)
            {
                mLogicBox.SetDataObject<VariableObj>(KEY_LOOP_VAR, LoopVar);
                mLogicBox.SetDataObject<VariableObj>(KEY_LOOP_COUNT, LoopCount);
            }

            return isOK;
        }

        protected override bool DoValidation()
        {
            bool isOK = base.DoValidation();
            if (isOK)
            {// Check Loop Count
                VariableObj newVar = this.LoopCount;
                // The count is checked first; if it fails, the counter is not checked and keeps
                // its old value.
                isOK = gDataObj.GetVariableObjFromComboBox(this.cmbCount, DataTypeEnum.Integer, ref newVar);
                if (isOK)
                {
                    this.LoopCount = newVar;

                    // Check Loop Variable
                    newVar = LoopVar;
                    isOK = gDataObj.GetVariableObjFromComboBox(this.CmbRes, DataTypeEnum.Integer, ref newVar);
                    if (isOK)
                    {
                        // A system variable is refused as counter and CmbRes is marked as an
                        // error.
                        isOK = !newVar.IsSystemVar;
                        if (isOK)
                        {
                            LoopVar = newVar;
                            CommonDataObj.ShowControlOK(CmbRes);
                        }
                        else
                        {
                            CommonDataObj.ShowControlError(CmbRes);
                        }
                    }
                }
            }
            return isOK;
        }

        public override void UpdateVariable()
        {
            CommonUpdateVariableWithConst(cmbCount);

            // Only integer variables with Write access are offered as counter.
            this.gDataObj.FillVariableNameInComboBoxWithType(
                this.CmbRes,
                DataTypeEnum.Integer,
                DataType.VariableRWType.Write
                );
        }

        public override string GetZenveVo_ProcessName()
        {
            return "FM_LoopRun";
        }

        public override string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0) return ";";

            // Defaults to 1 unless the count is a constant or an integer variable; a constant that
            // does not parse also becomes 1, while -1 passes through unchanged.
            String cnt = "1";

            if (LoopCount.IsConst)
            {
                cnt = StringUtil.ParseInt32(LoopCount.Value, 1).ToString();
            }
            else if (LoopCount.Type == DataTypeEnum.Integer)
            {
                cnt = LoopCount.GetCodeVariable();
            }

            // The counter is passed by address.
            String varName = "&" + LoopVar.GetCodeVariable();

            return String.Format("FM_LoopInit(&gFCModule[{0}],{1},{2});", ModuleID - 1, cnt, varName);
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph item = new Paragraph();
            if (!DoValidation())
            {
                AddSource_Comment(item, "//Setting Error!");
                return item;
            }

            String cnt = "";
            // Unlike GetZenveVo_Init, the constant text is used as typed, and a count that is
            // neither constant nor integer yields an empty string.
            if (LoopCount.IsConst)
            {
                cnt = LoopCount.Value;
            }
            else if (LoopCount.Type == DataTypeEnum.Integer)
            {
                cnt = GetVariableSourceCode(LoopCount, true);
            }
            AddSource_Loop(item, LoopVar.Name, cnt);
            return item;
        }

        private void InsertConst_Endless(ComboBox box)
        {
            box.Items.Insert(0, mConst_Endless);
        }

        /// <summary>
        /// Fix Index because we had in this afters use ConstComboBox
        /// </summary>
        /// <param name="box"></param>
        private void FixComboBoxMappingConst(ComboBox box)
        {
            // The -2 fallback keeps empty or non-numeric text from matching; text -1 selects index
            // 0, where InsertConst_Endless places the endless constant.
            if ((box.SelectedIndex == -1) &&
                (StringUtil.ParseInt32(box.Text, -2) == -1))
            {
                box.SelectedIndex = 0;
            }
        }

        private void CommonUpdateVariableWithConst(ComboBox box)
        {
            int cur = -1;
            // Refilling clears the selection, so only the endless entry at index 0 is reselected
            // after it is inserted again; other selections are not restored here.
            if (box.SelectedIndex == 0)
            {
                cur = 0;
            }

            this.gDataObj.FillVariableNameInComboBoxWithType(
                box,
                DataType.DataTypeEnum.Integer
                );

            this.InsertConst_Endless(box);

            if (cur >= 0) box.SelectedIndex = cur;
        }

        #region [Python]

        /// <summary>
        /// Count 3 gives counter = 1, while counter &lt;= 3 :, then counter += 1 indented two
        /// spaces, which is three passes; count -1 gives while True :.
        /// </summary>
        public override Paragraph GetZenveVo_PythonSource()
        {
            Paragraph item = new Paragraph();
            if (!DoValidation())
            {
                AddSource_Comment(item, "#Setting Error!");
                return item;
            }

            String cnt = "";
            if (LoopCount.IsConst)
            {
                cnt = LoopCount.Value;
            }
            else if (LoopCount.Type == DataTypeEnum.Integer)
            {
                cnt = GetVariableSourceCode(LoopCount, true);
            }

            //k = 1
            item.Inlines.Add(new Run(LoopVar.Name) { Foreground = SOURCE_BRUSH_CODE });
            item.Inlines.Add(new Run(" = 1 ") { Foreground = SOURCE_BRUSH_CODE });
            item.Inlines.Add(new LineBreak());
            //while k <= 2:
            item.Inlines.Add(new Run("while ") { Foreground = SOURCE_BRUSH_CODE });
            if ("-1".Equals(cnt))
            {
                item.Inlines.Add(new Run("True") { Foreground = SOURCE_BRUSH_CODE });
            }
            else
            {
                item.Inlines.Add(new Run(LoopVar.Name) { Foreground = SOURCE_BRUSH_CODE });
                item.Inlines.Add(new Run(" <= ") { Foreground = SOURCE_BRUSH_CODE });
                item.Inlines.Add(new Run(cnt) { Foreground = SOURCE_BRUSH_VALUE });
            }
            item.Inlines.Add(new Run(" :") { Foreground = SOURCE_BRUSH_CODE });
            item.Inlines.Add(new LineBreak());
            //  k+=1
            item.Inlines.Add(new Run("  ") { Foreground = SOURCE_BRUSH_CODE });
            item.Inlines.Add(new Run(LoopVar.Name) { Foreground = SOURCE_BRUSH_CODE });
            item.Inlines.Add(new Run(" += ") { Foreground = SOURCE_BRUSH_CODE });
            item.Inlines.Add(new Run("1") { Foreground = SOURCE_BRUSH_CODE });

            return item;
        }

        #endregion
    }
}
