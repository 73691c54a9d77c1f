/*
 * Backs the editor view of a switch logic box with a variable number of cases. Each case is a
 * CaseItem control in stackPanel, backed by a CaseItemDataObj in mCaseDataList and tied to its own
 * TRUE output connector. InitData rebuilds the cases from serialized data and then appends a
 * CaseAdd control; cases added later are inserted just before that control. SaveData validates,
 * then stores the switch variable, the count and the serialized case list. Code generation emits a
 * C if/else chain that picks the job ID of the linked box, plus C-style and Python preview text.
 */
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.Events;
using ArduinoVP.Lang;
using ArduinoVP.Utils;
using CommUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace ArduinoVP.CodeBlock.LogicBox
{
    public partial class LBView_Switch : LBViewBase
    {
        public static readonly string KEY_SWITCH_VAR = "LB_SWITCH_VAR";
        public static readonly string KEY_SWITCH_COUNT = "LB_SWITCH_COUNT";
        /// <summary>
        /// Under this key the whole mCaseDataList is serialized, together with each case's
        /// ConnectorID.
        /// </summary>
        public static readonly string KEY_SWITCH_CASE_LIST = "LB_SWITCH_CASE_LIST";

        public VariableObj SwitchVar { get; set; }

        /// <summary>
        /// Count is the number of cases. A load raises it to cover the highest stored index, a
        /// delete resets it to the list size, and it drives the control height.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Holds the case data in order; it is serialized on save and walked by all three code
        /// generators.
        /// </summary>
        private List<CaseItemDataObj> mCaseDataList = null;

        /// <summary>
        /// Set when the connectors are built, and looked up again by name in InitData;
        /// GetZenveVo_Init uses it to find the box linked to the default branch.
        /// </summary>
        private ConnectorDataObj mDefaultConnector = null;

        public LBView_Switch()
            : base()
        {
            mCaseDataList = new List<CaseItemDataObj>();

            InitializeComponent();
        }

        /// <summary>
        /// Non-null only while a deferred margin update is pending, so repeated requests schedule a
        /// single tick.
        /// </summary>
        private DispatcherTimer mUpdateConnectorHeightTimer;

        /// <summary>
        /// The variable combo box inside the title control. InitNodeView and InitData both fetch
        /// it, and ShowContent, DoValidation and UpdateVariable read it.
        /// </summary>
        private ComboBox CmbRes = null;

        protected override void InitNodeView()
        {
            if (mViewModel == null)
            {
                return;
            }

            CmbRes = this.titleControl.getCmbVar();


            InitNodeViewStyle_Structure("MW_Switch");

            AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
            // Case connectors are later inserted at their case index among the outputs.
            mDefaultConnector = AddOutputConnector(R.getStr("LB_Default"), ConnectorDataType.TRUE);
            AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);

            UpdateVariable();
        }

        /// <summary>
        /// Finds the first output whose name equals the localized Default label; if none matches,
        /// mDefaultConnector keeps its previous value.
        /// </summary>
        private void getDefaultConnector()
        {
            if (mViewModel != null)
            {
                string defaultConnectorStr = R.getStr("LB_Default");
                foreach (ConnectorViewModel oneConnector in mViewModel.OutputConnectors)
                {
                    if (defaultConnectorStr.Equals(oneConnector.Name))
                    {
                        mDefaultConnector = oneConnector.SpotData;
                        break;
                    }
                }
            }
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            getDefaultConnector();

            CmbRes = this.titleControl.getCmbVar();


            this.LogicType = LogicBoxType.L_SWITCH;

            SwitchVar = mLogicBox.GetDataObject<VariableObj>(KEY_SWITCH_VAR);
            // When no count is stored it starts at 0, and AddOneCase raises it as loaded cases
            // arrive.
            Count = mLogicBox.GetDataInt(KEY_SWITCH_COUNT, 0);

            this.stackPanel.Children.Clear();
            if (this.GetDeserializeObj<List<CaseItemDataObj>>(KEY_SWITCH_CASE_LIST, ref mCaseDataList))
            {
                foreach (CaseItemDataObj dataObj in mCaseDataList)
                {
                    // isAdd is false because the loaded list already holds these objects; each is
                    // only appended to the panel.
                    this.AddOneCase(dataObj, false);
                }

                UpdateStackPanelHeight();
            }

            //add Add control
            CaseAdd uiAdd = new CaseAdd();
            uiAdd.AddEvent += AddItem_AddEvent;
            this.stackPanel.Children.Add(uiAdd);

            ShowContent();

            DoUpdateOutputConnectorPosition();
        }
        #region CaseAdd Event Handler
        private void AddItem_AddEvent(object sender, EventArgs e)
        {
            // Passing null creates a case with the next index and a new connector.
            this.AddOneCase(null, true);

            DoUpdateOutputConnectorPosition();
        }
        #endregion
        private NodeItem mActionNodeItem;
        private void DoUpdateOutputConnectorPosition()
        {
            // The margin search runs on a 50 ms dispatcher tick rather than at once. A request
            // made while one is already pending is ignored.
            if (mUpdateConnectorHeightTimer == null)
            {
                mUpdateConnectorHeightTimer = new DispatcherTimer();
                mUpdateConnectorHeightTimer.Interval = TimeSpan.FromMilliseconds(50);
                mUpdateConnectorHeightTimer.Tick += MUpdateConnectorHeightTimer_Tick;

                mUpdateConnectorHeightTimer.Start();
            }
        }

        private void MUpdateConnectorHeightTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once.
            mUpdateConnectorHeightTimer.Stop();

            mActionNodeItem = WpfUtils.FindAncestor<NodeItem>(this.stackPanel);
            if (mActionNodeItem != null)
            {
                // Text blocks whose text starts with the localized True label are the case
                // connector labels named in FindOrInsertCaseConnector. Each gets a margin of
                // 0,5,5,5.
                ICollection<TextBlock> dataTextBlocks = WpfUtils.FindTypedElements<TextBlock>(mActionNodeItem);
                if (dataTextBlocks != null && dataTextBlocks.Count() > 0)
                {
                    String trueStr = R.getStr("LB_True");
                    foreach (TextBlock dataTextBlock in dataTextBlocks)
                    {
                        if (!StringUtil.IsStrNull(dataTextBlock.Text) && dataTextBlock.Text.StartsWith(trueStr))
                        {
                            dataTextBlock.Margin = new Thickness(0, 5, 5, 5);
                        }                       
                    }
                }
            }

            // Clearing the field lets the next DoUpdateOutputConnectorPosition call create a new
            // timer.
            mUpdateConnectorHeightTimer = null;
        }

        private void ShowContent()
        {
            CommonDataObj.CommonSetVarComboBox(SwitchVar, CmbRes);
        }

        private void UpdateStackPanelHeight()
        {
            // Example: 3 cases give a height of 3 * 31 + 35 = 128.
            this.Height = Count * 31 + 35;
        }

        /// <summary>
        /// Looks up an output connector by UUID in mLogicBox.Outputs. When the UUID is null or
        /// empty, or matches nothing, it creates a TRUE connector named with the True label and
        /// inserts it at insertIx. It returns null only when there is no logic box.
        /// </summary>
        private ConnectorDataObj FindOrInsertCaseConnector(String uuid, int insertIx)
        {
            ConnectorDataObj connectorData = null;
            if (this.mLogicBox == null)
            {
                return connectorData;
            }

            if (!StringUtil.IsStrNull(uuid))
            {
                foreach (ConnectorDataObj aConnector in this.mLogicBox.Outputs)
                {
                    if (uuid.Equals(aConnector.UUID))
                    {
                        connectorData = aConnector;
                        break;
                    }
                }
            }

            if (connectorData == null)
            {
                //add connector
                connectorData = new ConnectorDataObj(ConnectorDataType.TRUE);
                connectorData.Name = R.getStr("LB_True");

                this.InsertOutputConnector(connectorData, insertIx);

                if (mViewModel != null)
                {
                    mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Structure;
                }
            }

            return connectorData;
        }
        #region Case Item
        /// <summary>
        /// Handles two cases. New cases (dataObj null, from the add button) get the next index, a
        /// fresh connector, a place before CaseAdd, a list entry and a resize. Loaded cases are
        /// appended and reconnected, with the list and height left to InitData.
        /// </summary>
        private void AddOneCase(CaseItemDataObj dataObj, bool isAdd)
        {
            CaseItem uiCaseItem = new CaseItem();
            uiCaseItem.SetLogicBoxManager(this.mLBManager);

            if (dataObj == null)
            {
                dataObj = new CaseItemDataObj();

                //add data
                dataObj.Index = this.Count;
                this.Count++;

                ConnectorDataObj aConnector = this.FindOrInsertCaseConnector(null, dataObj.Index);
                dataObj.SetConnector(aConnector);
            }
            else
            {
                // Example: a loaded case with index 4 while Count is 2 raises Count to 5.
                if (dataObj.Index >= this.Count)
                {
                    this.Count = dataObj.Index + 1;
                }

                // An attached connector is reused. Otherwise the stored ConnectorID is looked up,
                // and a new connector is created at the case index when it is not found.
                ConnectorDataObj aConnector = dataObj.GetConnector();
                if (aConnector == null)
                {
                    aConnector = this.FindOrInsertCaseConnector(dataObj.ConnectorID, dataObj.Index);
                    if (aConnector != null)
                    {
                        dataObj.SetConnector(aConnector);
                    }
                }
            }

            uiCaseItem.CaseItemData = dataObj;
            uiCaseItem.DeleteEvent += Item_DeleteEvent;

            // When the panel is not empty and isAdd is set, the item goes before the last child,
            // which InitData made the CaseAdd control.
            if (this.stackPanel.Children.Count == 0 || !isAdd)
            {
                this.stackPanel.Children.Add(uiCaseItem);
            }
            else
            {
                this.stackPanel.Children.Insert(this.stackPanel.Children.Count - 1, uiCaseItem);
            }

            if (isAdd)
            {
                //add to data list
                this.mCaseDataList.Add(dataObj);

                UpdateStackPanelHeight();
            }
        }

        /// <summary>
        /// Removes the case's data and control, renumbers the remaining indices from 0, sets Count
        /// to the list size and resizes. It then removes the case's output connector by its stored
        /// ID, if there is one.
        /// </summary>
        private void Item_DeleteEvent(object sender, ObjectEventArgs e)
        {
            CaseItem uiCaseItem = e.Obj as CaseItem;
            if (uiCaseItem != null)
            {
                String uuid = null;

                //delete data
                this.mCaseDataList.Remove(uiCaseItem.CaseItemData);

                this.stackPanel.Children.Remove(uiCaseItem);

                //update ix
                for (int i = 0; i < this.mCaseDataList.Count; i++)
                {
                    this.mCaseDataList[i].Index = i;
                }

                this.Count = this.mCaseDataList.Count;

                UpdateStackPanelHeight();


                if (uiCaseItem.CaseItemData != null)
                {
                    uuid = uiCaseItem.CaseItemData.ConnectorID;
                }
                if (!StringUtil.IsStrNull(uuid))
                {
                    this.RemoveOutputConnector(uuid);
                }
            }
        }
        #endregion
        public override bool SaveData()
        {
            bool isOk = base.SaveData();
            if (!isOk)
            {
                return isOk;
            }

            isOk = DoValidation();
            if (isOk)
            {
                mLogicBox.SetDataObject(KEY_SWITCH_VAR, this.SwitchVar);
                // The variable and count are written before the case items are checked, so a
                // failing case still leaves these two stored, while the case list is not written.
                mLogicBox.SetDataInt(KEY_SWITCH_COUNT, this.Count);

                foreach (UIElement uiChild in this.stackPanel.Children)
                {
                    CaseItem uiCaseItem = uiChild as CaseItem;
                    // The loop stops at the first case item that fails its check.
                    if (uiCaseItem != null && !uiCaseItem.CheckValidation())
                    {
                        isOk = false;
                        break;
                    }
                }

                if (isOk)
                {
                    isOk = this.SetSerializeObj<List<CaseItemDataObj>>(KEY_SWITCH_CASE_LIST, this.mCaseDataList);
                }
            }

            return isOk;
        }

        protected override bool DoValidation()
        {
            bool isOk = base.DoValidation();

            //switch value variable
            VariableObj dataObj = this.SwitchVar;
            // DataTypeEnum.All accepts a switch variable of any type. SwitchVar is replaced only
            // when the base check and this read both succeed.
            isOk &= gDataObj.GetVariableObjFromComboBox(CmbRes, DataTypeEnum.All, ref dataObj);
            if (isOk)
            {
                this.SwitchVar = dataObj;
            }

            foreach (UIElement uiChild in this.stackPanel.Children)
            {
                CaseItem uiCaseItem = uiChild as CaseItem;
                if (uiCaseItem != null)
                {
                    // With &=, every case item's CheckValidation still runs after an earlier
                    // failure.
                    isOk &= uiCaseItem.CheckValidation();
                }
            }


            return isOk;
        }

        public override void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBoxWithType(CmbRes, DataTypeEnum.All);
        }

        #region override method
        public override string GetZenveVo_ProcessName()
        {
            return "FM_SwitchRun";
        }

        /// <summary>
        /// Builds a C fragment that sets isMatch to 1 and jobID to 0. It opens an if chain with "if
        /// (0){;}" so that each linked case can begin with "else". Cases with no linked box are
        /// skipped. The final else uses the default box's ModuleID, or sets isMatch to 0 when
        /// nothing is linked. A positive jobID is passed to SetModulePointer with this module's
        /// pTrue, and FM_SwitchInit gets isMatch.
        /// </summary>
        public override string GetZenveVo_Init()
        {
            if (this.TaskID == 0 || this.ModuleID == 0)
            {
                return ";";
            }

            StringBuilder builder = new StringBuilder();

            SwitchVar.GetCodeVariable();

            builder.AppendLine("uint8_t isMatch = 1;");
            builder.AppendLine("uint8_t jobID = 0;");
            builder.AppendLine("if (0){;}");

            LBViewBase uiLBView = null;
            int linkedID;
            foreach (CaseItemDataObj caseItem in this.mCaseDataList)
            {
                // Example: with module 5 linked to the first case and nothing linked to the second
                // or to Default, the chain is "if (0){;}", "else" plus the first case's init text,
                // "{jobID = 5;}", then "else {isMatch = 0;}".
                linkedID = 0;
                uiLBView = caseItem.GetLinkedLBView();
                if (uiLBView != null)
                {
                    linkedID = uiLBView.ModuleID;
                    // The case data gets the current switch variable before its own init text is
                    // built.
                    caseItem.VarSwitch = this.SwitchVar;


                    builder.Append("else ");
                    builder.AppendLine(caseItem.GetZenveVo_Init());
                    builder.AppendLine(String.Format("{{jobID = {0};}}", linkedID));
                }
            }
            builder.Append("else {");
            bool isConnected = false;
            if (this.mDefaultConnector != null)
            {
                // The box connected to the Default connector supplies the job ID for the else
                // branch.
                LogicBoxData lbData = this.mLBManager.GetCommonLogicBox(this.mDefaultConnector);
                if (lbData != null)
                {
                    builder.AppendLine(String.Format("jobID = {0};", lbData.LogicBoxView.ModuleID));
                    isConnected = true;
                }
            }
            if (!isConnected)
            {
                builder.Append("isMatch = 0;");
            }
            builder.AppendLine("}");

            builder.AppendLine("if (jobID > 0){");
            builder.AppendLine(String.Format("struct ZENVEVO_MODULE_CONTENT *pM = &gFCModule[{0}];", this.ModuleID - 1));
            builder.AppendLine("SetModulePointer(jobID, &(pM->pTrue));");
            builder.AppendLine("};");

            // This call runs after the pointer is set, with isMatch still 1 whenever a case or a
            // linked default was reached.
            builder.AppendLine(String.Format("FM_SwitchInit(&gFCModule[{0}],isMatch);", this.ModuleID - 1));

            return builder.ToString();
        }

        /// <summary>
        /// Produces the C-style preview. If validation fails, the result is a single error comment.
        /// </summary>
        public override Paragraph GetZenveVo_Source()
        {
            Paragraph sourceCode = new Paragraph();

            if (!DoValidation())
            {
                AddSource_Comment(sourceCode, "//Setting Error!");
                return sourceCode;
            }

            // An integer switch uses the variable's source text and passes false when adding each
            // case; any other type uses the raw name and passes true.
            if (SwitchVar.Type == DataTypeEnum.Integer)
            {
                //Switch(var){
                AddSourceSwitch(sourceCode, LBViewBase.GetVariableSourceCode(SwitchVar, true));

                //case *:
                foreach (CaseItemDataObj oneCase in mCaseDataList)
                {
                    int i = 0;
                    // Every case value must parse as an int. Example: "3" passes, but "a" returns
                    // a new error paragraph and drops all text built so far.
                    if (!int.TryParse(oneCase.CaseValue, out i))
                    {                        
                        Paragraph errorSourceCode = new Paragraph();
                        AddSource_Comment(errorSourceCode, "//Setting Error!");
                        return errorSourceCode;
                    }

                    AddSource_CaseinSwitch(sourceCode, oneCase.CaseValue, false);
                }

                //default:
                this.AddSource_Default(sourceCode);
            }
            else
            {
                //Switch(var){
                AddSourceSwitch(sourceCode, SwitchVar.Name);

                //case *:
                foreach (CaseItemDataObj oneCase in mCaseDataList)
                {
                    AddSource_CaseinSwitch(sourceCode, oneCase.CaseValue, true);
                }

                //default:
                this.AddSource_Default(sourceCode);
            }

            return sourceCode;
        }

        /// <summary>
        /// Produces a Python preview: a SwitchCase(input) function that builds a dict of the case
        /// values and returns val.get(input, "Default"), followed by a call to it with the switch
        /// variable.
        /// </summary>
        public override Paragraph GetZenveVo_PythonSource()
        {
            Paragraph sourceCode = new Paragraph();

            if (!DoValidation())
            {
                AddSource_Comment(sourceCode, "#Setting Error!");
                return sourceCode;
            }

            //def SwitchItem( input ):
            sourceCode.Inlines.Add(new Run("def ") { Foreground = SOURCE_BRUSH_PRESERVED_WORD });
            sourceCode.Inlines.Add(new Run("SwitchCase(input):")
            {
                Foreground = SOURCE_BRUSH_CODE
            });
            sourceCode.Inlines.Add(new LineBreak());

            // val = {
            sourceCode.Inlines.Add(new Run("  val = {")
            {
                Foreground = SOURCE_BRUSH_CODE
            });
            sourceCode.Inlines.Add(new LineBreak());

            if (SwitchVar.Type == DataTypeEnum.Integer)
            {
                int i = 0;
                foreach (CaseItemDataObj oneCase in mCaseDataList)
                {
                    int j = 0;
                    if (!int.TryParse(oneCase.CaseValue, out j))
                    {
                        Paragraph errorSourceCode = new Paragraph();
                        AddSource_Comment(errorSourceCode, "//Setting Error!");
                        return errorSourceCode;
                    }

                    //    case :"" ,
                    sourceCode.Inlines.Add(new Run("    ")
                    {
                        Foreground = SOURCE_BRUSH_CODE
                    });
                    sourceCode.Inlines.Add(new Run(oneCase.CaseValue)
                    {
                        Foreground = SOURCE_BRUSH_CODE
                    });
                    sourceCode.Inlines.Add(new Run(" : \"\"")
                    {
                        Foreground = SOURCE_BRUSH_CODE
                    });

                    i++;
                    // Counting the emitted entries puts a comma and line break after every entry
                    // but the last.
                    if (i < mCaseDataList.Count)
                    {
                        sourceCode.Inlines.Add(new Run(",")
                        {
                            Foreground = SOURCE_BRUSH_CODE
                        });
                        sourceCode.Inlines.Add(new LineBreak());
                    }
                }
            }
            else
            {
                int i = 0;
                foreach (CaseItemDataObj oneCase in mCaseDataList)
                {
                    //    case :"" ,
                    sourceCode.Inlines.Add(new Run("    \"")
                    {
                        Foreground = SOURCE_BRUSH_CODE
                    });
                    sourceCode.Inlines.Add(new Run(oneCase.CaseValue)
                    {
                        Foreground = SOURCE_BRUSH_CODE
                    });
                    sourceCode.Inlines.Add(new Run("\" : \"\"")
                    {
                        Foreground = SOURCE_BRUSH_CODE
                    });

                    i++;
                    if (i < mCaseDataList.Count)
                    {
                        sourceCode.Inlines.Add(new Run(",")
                        {
                            Foreground = SOURCE_BRUSH_CODE
                        });
                        sourceCode.Inlines.Add(new LineBreak());
                    }
                }
            }            

            // This break ends the last entry's line, which the loop leaves open.
            sourceCode.Inlines.Add(new LineBreak());
            sourceCode.Inlines.Add(new Run("  }")
            {
                Foreground = SOURCE_BRUSH_CODE
            });
            sourceCode.Inlines.Add(new LineBreak());

            sourceCode.Inlines.Add(new Run("  return ")
            {
                Foreground = SOURCE_BRUSH_PRESERVED_WORD
            });

            //return switch( input, "default" )
            sourceCode.Inlines.Add(new Run("val.get(input, \"Default\")") { Foreground = SOURCE_BRUSH_CODE });
            sourceCode.Inlines.Add(new LineBreak());

            //call item            
            if (SwitchVar.Type == DataTypeEnum.Integer)
            {
                sourceCode.Inlines.Add(new Run("SwitchCase(" + LBViewBase.GetVariableSourceCode(SwitchVar, true) + ")") { Foreground = SOURCE_BRUSH_CODE });
            }
            else
            {
                sourceCode.Inlines.Add(new Run("SwitchCase(" + SwitchVar.Name + ")") { Foreground = SOURCE_BRUSH_CODE });
            }            

            return sourceCode;
        }
        #endregion
    }
}
