/*
 * Edits and emits a condition block: an ordered list of ConditionItemDataObj entries, each shown
 * as a ConditionItem row in stackPanel, with a ConditionAdd row kept at the bottom. InitData
 * restores the list and Count from the logic box's key-value data. AddOneCondition and
 * Item_DeleteEvent keep the list, the rows, each item's Index and Count in step, and SaveData
 * writes Count and the serialized list back. GetZenveVo_Init produces the C init statements.
 * GetZenveVo_Source and GetZenveVo_PythonSource turn the same list into an if-expression joined by
 * and/or, and both emit only an error comment when DoValidation fails.
 */
using ArduinoVP.CodeBlock.DataType;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_Condition.xaml 的互動邏輯
    /// </summary>
    public partial class LBView_Condition : LBViewBase
    {
        /// <summary>
        /// 條件數量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 條件 Key
        /// </summary>
        public static readonly string KEY_COUNT = "LB_CONDITION_COUNT";
        /// <summary>
        /// 條件清單 Key
        /// </summary>
        public static readonly string KEY_CONDITION_DATA_LIST = "LB_CONDITION_DATA_LIST";

        /// <summary>
        /// 條件清單
        /// </summary>
        private List<ConditionItemDataObj> mConditionDataList;

        /// <summary>
        /// 初始化
        /// </summary>
        public LBView_Condition()
        {
            //預設值
            mConditionDataList = new List<ConditionItemDataObj>();
            // The list is created before InitializeComponent, so it exists before InitData or any
            // event handler reaches it.
            InitializeComponent();
        }

        /// <summary>
        /// 初始化介面
        /// </summary>
        protected override void InitNodeView()
        {
            // Without a view model there is nothing to style or attach connectors to, so the node
            // view is left untouched.
            if (mViewModel == null)
            {
                return;
            }
            //套用美術資源
            InitNodeViewStyle_Structure("MW_Condition", false);

            //////////////////////////////////////////////////

            AddInputConnector(Lang.R.getStr("LB_Do"), ConnectorDataType.DO);//執行
            // One Do input and three outputs, True, False and Next, created in this order.
            AddOutputConnector(Lang.R.getStr("LB_True"), ConnectorDataType.TRUE);//符合
            AddOutputConnector(Lang.R.getStr("LB_False"), ConnectorDataType.FALSE);//不符合
            AddOutputConnector(Lang.R.getStr("LB_Next"), ConnectorDataType.NEXT);//向下執行
        }

        /// <summary>
        /// 初始化資料
        /// </summary>
        /// <param name="isOnlyUpdateValue"></param>
        public override void InitData(bool isOnlyUpdateValue)
        {
            // The base call runs first, and the type and values below are read from mLogicBox
            // after it.
            base.InitData(isOnlyUpdateValue);
            //初始化類型
            LogicType = LogicBoxType.L_CONDITION;

            //取得累積次數
            Count = mLogicBox.GetDataInt(KEY_COUNT, 0);
            //取得狀態清單
            if (this.GetDeserializeObj(KEY_CONDITION_DATA_LIST, ref mConditionDataList))
            {
                // Existing rows are cleared before the restored items are added, so reloading does
                // not stack a second copy of each row. isAdd is false because these items are
                // already in mConditionDataList.
                stackPanel.Children.Clear();
                foreach (var cond in mConditionDataList)
                {
                    AddOneCondition(cond, false);
                }
                // Height follows Count, which AddOneCondition has raised to at least one past the
                // highest restored Index.
                UpdateStackPanelHeight();
            }

            // A condition box with no saved items gets one blank condition, so it is not shown
            // empty. AddOneCondition gives that item Index Count and adds it to the list.
            if (mLogicBox.LogicType == LogicBoxType.L_CONDITION && mConditionDataList.Count == 0)
            {
                AddOneCondition(null, true);
            }

            // The ConditionAdd row is appended after all condition rows. AddOneCondition relies on
            // this when it inserts later rows just before the final child.
            ConditionAdd item = new ConditionAdd();
            item.AddEvent += AddItem_AddEvent;
            stackPanel.Children.Add(item);
        }

        /// <summary>
        /// 新增一個條件
        /// </summary>
        /// <param name="dataObj"></param>
        /// <param name="isAdd"></param>
        private void AddOneCondition(ConditionItemDataObj dataObj, bool isAdd)
        {
            // A new row is built on every call, and only where its data object comes from differs
            // between the new and the restored case.
            var item = new ConditionItem();

            if (dataObj == null)
            {
                dataObj = new ConditionItemDataObj();
                // A fresh item takes the current Count as its Index before Count grows, e.g. Count
                // 2 gives Index 2 and leaves Count at 3.
                dataObj.Index = Count;
                Count++;
            }
            else
            {
                // Restored items may carry an Index at or beyond Count. Count is then raised to
                // Index + 1 so the next new item cannot reuse that index, e.g. Count 2 and Index 4
                // make Count 5.
                dataObj.FixGlobalLink();

                if (dataObj.Index >= Count)
                {
                    Count = dataObj.Index + 1;
                }
            }

            item.ConditionItemData = dataObj;
            item.DeleteEvent += Item_DeleteEvent;
            // Restored rows, and a row added to an empty panel, are appended. Rows added later are
            // inserted at Children.Count - 1, ahead of the ConditionAdd row at the end.
            if (stackPanel.Children.Count == 0 || !isAdd)
            {
                stackPanel.Children.Add(item);
            }
            else
            {
                stackPanel.Children.Insert(stackPanel.Children.Count - 1, item);
            }

            // Only new items are appended to the list here, because restored items are already in
            // it.
            if (isAdd)
            {
                mConditionDataList.Add(dataObj);
                UpdateStackPanelHeight();
            }
        }

        /// <summary>
        /// 更新面板高度
        /// </summary>
        private void UpdateStackPanelHeight()
        {
            // Height is Count times 60 units, so three conditions give 180. It follows Count, not
            // the number of rows in the panel.
            this.Height = Count * 60;//一個條件項目的高度=60
        }

        /// <summary>
        /// 有增加項目的時候
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddItem_AddEvent(object sender, EventArgs e)
        {
            // Each click of the ConditionAdd row appends one blank condition at the end of the
            // list.
            AddOneCondition(null, true);
        }

        /// <summary>
        /// 有刪除項目的時候
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_DeleteEvent(object sender, EventArgs e)
        {
            // The sender is the ConditionItem that raised DeleteEvent, and any other sender is
            // ignored.
            var item = sender as ConditionItem;
            if (item != null)
            {
                // Both the data and the row are removed, then indices are renumbered from 0. For
                // example, deleting Index 1 of 0,1,2 leaves 0,1, Count 2 and height 120. The
                // source generators rely on Index 0 marking the first item.
                mConditionDataList.Remove(item.ConditionItemData);
                stackPanel.Children.Remove(item);

                //重排列項目
                for (int i = 0; i < mConditionDataList.Count; ++i)
                {
                    mConditionDataList[i].Index = i;
                }

                //表格數量
                Count = mConditionDataList.Count;
                UpdateStackPanelHeight();
            }
        }

        /// <summary>
        /// 儲存資料
        /// </summary>
        /// <returns></returns>
        public override bool SaveData()
        {
            // If the base save fails, nothing of this box is written.
            bool ret = base.SaveData();

            if (!ret) { return ret; }

            //設定參數
            mLogicBox.SetDataInt(KEY_COUNT, Count);

            //確認狀態是否正確
            foreach (var obj in stackPanel.Children)
            {
                ConditionItem item = obj as ConditionItem;
                if (item != null)
                {
                    // The first invalid row stops the loop and leaves ret false, so the condition
                    // list is not serialized.
                    if (!item.CheckValidation())
                    {
                        ret = false;
                        break;
                    }
                }
            }

            //設定條件列表
            if (ret) { ret = this.SetSerializeObj(KEY_CONDITION_DATA_LIST, mConditionDataList); }

            return ret;
        }

        /// <summary>
        /// 檢查設定是否正確
        /// </summary>
        protected override bool DoValidation()
        {
            // &= calls CheckValidation on every row instead of stopping at the first failure. The
            // result is false if the base check or any row fails.
            bool ret = base.DoValidation();
            //////////////////////
            foreach (var obj in stackPanel.Children)
            {
                ConditionItem item = obj as ConditionItem;
                if (item != null)
                {
                    ret &= item.CheckValidation();
                }
            }
            return ret;
        }

        /// <summary>
        /// 更新變數狀態
        /// </summary>
        public override void UpdateVariable()
        {
            // Each ConditionItem refreshes its own variable state, and the ConditionAdd row is
            // skipped by the cast.
            foreach (var obj in stackPanel.Children)
            {
                ConditionItem item = obj as ConditionItem;
                if (item != null)
                {
                    item.UpdateVariable();
                }
            }
        }

        /// <summary>
        /// 此邏輯功能使用的執行函數
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_ProcessName()
        {
            return "FM_ConditionRun";
        }

        /// <summary>
        /// 初始化程式碼
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_Init()
        {
            // Without both a task ID and a module ID, the box emits only an empty C statement.
            if (TaskID == 0 || ModuleID == 0)
            {
                return ";";
            }
            StringBuilder sb = new StringBuilder();
            //////////////////////////
            sb.AppendLine("uint8_t result = 0;");
            //有幾個條件
            foreach (var cond in mConditionDataList)
            {
                sb.AppendLine(cond.GetZenveVo_Init());
            }
            // ModuleID counts from 1, so module 3 uses gFCModule[2].
            sb.AppendFormat("FM_ConditionInit(&gFCModule[{0}], result);", ModuleID - 1);
            //////////////////////////
            return sb.ToString();
        }

        /// <summary>
        /// 取得此功能要產生的程式碼
        /// </summary>
        /// <returns></returns>
        public override Paragraph GetZenveVo_Source()
        {
            Paragraph paragraph = new Paragraph();

            // An invalid setup yields only an error comment instead of partial code.
            if (!DoValidation())
            {
                AddSource_Comment(paragraph, "//Setting Error!");
                return paragraph;
            }

            // Parentheses wrap the whole expression only when there is more than one condition.
            if (mConditionDataList != null && mConditionDataList.Count > 1)
            {
                paragraph.Inlines.Add(new Run("if(")
                {
                    Foreground = SOURCE_BRUSH_CODE,
                });
            }
            else
            {
                paragraph.Inlines.Add(new Run("if")
                {
                    Foreground = SOURCE_BRUSH_CODE,
                });
            }

            //有幾個條件
            foreach (ConditionItemDataObj item in mConditionDataList)
            {
                var opStr = "";

                // Every item except Index 0 is preceded by its join and a line break: Link 0 gives
                // &&, and any other Link gives ||. For example, A > B followed by C == D with Link
                // 1 renders as if( A > B ||, a line break, then C == D ).
                if (item.Index != 0)
                {
                    if (item.Link == 0)
                    {
                        paragraph.Inlines.Add(new Run(" && "));
                    }
                    else
                    {
                        paragraph.Inlines.Add(new Run(" || "));
                    }
                    paragraph.Inlines.Add(new LineBreak());
                }

                ///Type = Integer，正常判斷式
                if (item.VarA.Type == DataTypeEnum.Integer)
                {
                    //比較式
                    switch (item.OP)
                    {
                        case ConditionOP.EQUAL:
                            opStr = "== ";
                            break;
                        case ConditionOP.GT:
                            opStr = "> ";
                            break;
                        case ConditionOP.GTEQ:
                            opStr = ">= ";
                            break;
                        case ConditionOP.LT:
                            opStr = "< ";
                            break;
                        case ConditionOP.LTEQ:
                            opStr = "<= ";
                            break;
                        case ConditionOP.NOT_EQUAL:
                            opStr = "!= ";
                            break;
                        default:
                            break;
                    }

                    // Integer operands are compared directly, each rendered by
                    // GetVariableSourceCode. An OP outside the six cases leaves opStr empty.
                    AddSource_CommonOperate(paragraph, GetVariableSourceCode(item.VarA, true),
                        opStr, GetVariableSourceCode(item.VarB, true));
                }
                else
                {
                    // For a non-integer VarA, the operator string ends in 0 and is handed to
                    // AddSource_CompareStr together with the two operand names, which builds the
                    // comparison.
                    var varBName = "";

                    //比較式
                    switch (item.OP)
                    {
                        case ConditionOP.EQUAL:
                            opStr = "== 0";
                            break;
                        case ConditionOP.GT:
                            opStr = "> 0";
                            break;
                        case ConditionOP.GTEQ:
                            opStr = ">= 0";
                            break;
                        case ConditionOP.LT:
                            opStr = "< 0";
                            break;
                        case ConditionOP.LTEQ:
                            opStr = "<= 0";
                            break;
                        case ConditionOP.NOT_EQUAL:
                            opStr = "!= 0";
                            break;
                        default:
                            break;
                    }

                    // A constant VarB is emitted through GetCodeVariableOrConst, and a variable
                    // VarB by its bare Name.
                    if (item.VarB.IsConst)
                    {
                        //變數
                        varBName = item.VarB.GetCodeVariableOrConst();
                    }
                    else
                    {
                        varBName = item.VarB.Name;
                    }

                    AddSource_CompareStr(paragraph, item.VarA.Name, varBName, opStr);
                }
            }
            if (mConditionDataList != null && mConditionDataList.Count > 1)
            {
                paragraph.Inlines.Add(new Run(")")
                {
                    Foreground = SOURCE_BRUSH_CODE,
                });
            }

            // The expression is followed by an empty brace pair on lines of its own.
            paragraph.Inlines.Add(new LineBreak());
            paragraph.Inlines.Add(new Run("{"));
            paragraph.Inlines.Add(new LineBreak());
            paragraph.Inlines.Add(new Run("}"));

            return paragraph;
        }

        /// <summary>
        /// 取得此功能要產生的 Python 程式碼
        /// </summary>
        /// <returns></returns>
        public override Paragraph GetZenveVo_PythonSource()
        {
            Paragraph paragraph = new Paragraph();

            // The checks and layout match the C version, except for a # comment on error, and/or
            // joins, and a trailing colon instead of braces.
            if (!DoValidation())
            {
                AddSource_Comment(paragraph, "#Setting Error!");
                return paragraph;
            }

            if (mConditionDataList != null && mConditionDataList.Count > 1)
            {
                paragraph.Inlines.Add(new Run("if (")
                {
                    Foreground = SOURCE_BRUSH_CODE,
                });
            }
            else
            {
                paragraph.Inlines.Add(new Run("if ")
                {
                    Foreground = SOURCE_BRUSH_CODE,
                });
            }

            //有幾個條件
            foreach (ConditionItemDataObj item in mConditionDataList)
            {
                var opStr = "";

                if (item.Index != 0)
                {
                    if (item.Link == 0)
                    {
                        paragraph.Inlines.Add(new Run(" and "));
                    }
                    else
                    {
                        paragraph.Inlines.Add(new Run(" or "));
                    }
                    paragraph.Inlines.Add(new LineBreak());
                }

                ///Type = Integer，正常判斷式
                if (item.VarA.Type == DataTypeEnum.Integer)
                {
                    //比較式
                    switch (item.OP)
                    {
                        case ConditionOP.EQUAL:
                            opStr = "== ";
                            break;
                        case ConditionOP.GT:
                            opStr = "> ";
                            break;
                        case ConditionOP.GTEQ:
                            opStr = ">= ";
                            break;
                        case ConditionOP.LT:
                            opStr = "< ";
                            break;
                        case ConditionOP.LTEQ:
                            opStr = "<= ";
                            break;
                        case ConditionOP.NOT_EQUAL:
                            opStr = "!= ";
                            break;
                        default:
                            break;
                    }

                    AddSource_CommonOperate(paragraph, GetVariableSourceCode(item.VarA, true),
                        opStr, GetVariableSourceCode(item.VarB, true));
                }
                else
                {
                    // Unlike the C version, the non-integer branch uses plain operators without
                    // the 0 and writes VarA.Name, the operator and VarB through
                    // AddSource_CommonOperate.
                    var varBName = "";

                    //比較式
                    switch (item.OP)
                    {
                        case ConditionOP.EQUAL:
                            opStr = "== ";
                            break;
                        case ConditionOP.GT:
                            opStr = "> ";
                            break;
                        case ConditionOP.GTEQ:
                            opStr = ">= ";
                            break;
                        case ConditionOP.LT:
                            opStr = "< ";
                            break;
                        case ConditionOP.LTEQ:
                            opStr = "<= ";
                            break;
                        case ConditionOP.NOT_EQUAL:
                            opStr = "!= ";
                            break;
                        default:
                            break;
                    }

                    if (item.VarB.IsConst)
                    {
                        //變數
                        varBName = item.VarB.GetCodeVariableOrConst();
                    }
                    else
                    {
                        varBName = item.VarB.Name;
                    }

                    AddSource_CommonOperate(paragraph, item.VarA.Name, opStr, varBName);
                }
            }
            if (mConditionDataList != null && mConditionDataList.Count > 1)
            {
                paragraph.Inlines.Add(new Run(")")
                {
                    Foreground = SOURCE_BRUSH_CODE,
                });
            }
            // The Python header ends with a colon, and no body is emitted.
            paragraph.Inlines.Add(new Run(" :")
            {
                Foreground = SOURCE_BRUSH_CODE,
            });
            return paragraph;
        }
    }
}
