/*
 * A logic-box view that keeps an ordered list of arithmetic rows, each assigning the result of an
 * operation on two operands to a result variable. InitData restores the row count and the row list
 * from the logic box's stored data, or creates one default row, builds a row control for each
 * entry in stackPanel, and gives the first row an auto-named result variable if it lacks one.
 * Adding and deleting rows keep mArithmeticDataList and stackPanel.Children in the same order.
 * SaveData and DoValidation check every row control, and SaveData then stores the count and the
 * serialized list. The source generators walk the list and emit one assignment per integer-result
 * row, in C-style or Python form.
 */
using ArduinoVP.CodeBlock.DataType;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_Arithmetic.xaml 的互動邏輯
    /// </summary>
    public partial class LBView_Arithmetic : LBViewBase
    {
        //預存變數的Key
        public static readonly string KEY_COUNT = "LB_ARITHMETIC_COUNT";
        /// <summary>
        /// Storage key for the serialized row list, read back in InitData through
        /// GetDeserializeObj.
        /// </summary>
        public static readonly string KEY_ARITHMETIC_DATA_LIST = "LB_ARITHMETIC_DATA_LIST";

        /// <summary>
        /// Row data in the same order as the row controls in stackPanel, so a panel index is also a
        /// list index.
        /// </summary>
        private List<ArithmeticItemDataObj> mArithmeticDataList;

        /// <summary>
        /// Next index handed to a new row; it also sets the view height. After loading it can
        /// exceed the row count, because it becomes the larger of the stored count and the highest
        /// row index plus one. A delete resets it to the list size.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 要求VariableName最尾的序號是目前最大序號再加1
        /// </summary>
        private static int AUTO_VARIABLE_ID = 1;
        /// <summary>
        /// The list starts empty and is replaced in InitData when stored data deserializes.
        /// </summary>
        public LBView_Arithmetic()
        {
            mArithmeticDataList = new List<ArithmeticItemDataObj>();

            InitializeComponent();
        }

        /// <summary>
        /// Nothing is styled until a view model is attached.
        /// </summary>
        protected override void InitNodeView()
        {
            if (mViewModel == null)
            {
                return;
            }
            InitNodeViewStyle_Arithmetic("MW_Arithmetic", true, true);
        }

        /// <summary>
        /// Gives a row a result variable when it has none. Names are probed from the static
        /// AUTO_VARIABLE_ID, which every instance shares and which grows on each probe. Example:
        /// the counter is 1 and VAR_001 exists, so VAR_002 is free; the name becomes VAR_002 and
        /// the counter ends at 3. An existing VarRes is kept and the counter is untouched. The
        /// title control always receives the final variable.
        /// </summary>
        private void InitAutoVariable(ArithmeticItem item)
        {
            string variName = "";

            VariableObj obj = null;

            if (item == null || item.ArithmeticItemData == null)
            {
                return;
            }

            //很重要!!! 因為XAML無法使用TitleTextControl.GetTitleCmbVariable綁定, 會造成CmbVarInit沒有初始化
            item.CmbRes = titleControl.getCmbVar();

            if (item.ArithmeticItemData.VarRes == null)
            {
                // The format sets a minimum width, so 7 gives VAR_007, or VAR_07 in two-digit
                // mode, and 1000 still gives VAR_1000.
                var formatName = "VAR_{0:000}";
                if (Properties.Settings.Default.VarFixDigital == 2)
                    formatName = "VAR_{0:00}";

                // Repeats until GetVariable finds no variable with the candidate name.
                do
                {
                    variName = string.Format(formatName, AUTO_VARIABLE_ID++);
                    obj = gDataObj.GetVariable(variName);
                }
                while (obj != null);

                // The new variable is named before UpdateAllVariable and the row's UpdateVariable
                // run.
                obj = gDataObj.createNewVarObj();
                obj.Name = variName;
                gDataObj.UpdateAllVariable();
                item.UpdateVariable();

                if (obj != null)
                {
                    item.ArithmeticItemData.VarRes = obj;
                    item.SetItemValue(); //很重要!!! 要使用此方式才能讓VarRes被設置回去
                }
            }
            else
            {
                // An assigned variable is reused and no new name is generated.
                obj = item.ArithmeticItemData.VarRes;
            }

            //很重要!!! 因為XAML無法使用TitleTextControl.GetTitleCmbVariable綁定, 會造成CmbVarInit沒有初始化
            titleControl.setVarObj(obj);

            // Refreshes the title once the variable is in place.
            this.UpdateTitleInfo(true);
        }

        /// <summary>
        /// Order matters: base data first, then the count, then the list. Count must be loaded
        /// before rows are rebuilt, because AddOneArithmetic may raise it. Only the first row gets
        /// an automatic result variable.
        /// </summary>
        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.L_ARITHMETIC;

            // Defaults to 0 when no count was stored.
            Count = mLogicBox.GetDataInt(KEY_COUNT, 0);
            // On success the list already holds the rows, so each is rebuilt with isAdd false to
            // avoid a second insertion. The height is set once, after the loop.
            if (this.GetDeserializeObj(KEY_ARITHMETIC_DATA_LIST, ref mArithmeticDataList))
            {
                this.stackPanel.Children.Clear();
                foreach (ArithmeticItemDataObj obj in mArithmeticDataList)
                {
                    this.AddOneArithmetic(obj, false);
                }
                UpdateStackPanelHeight();
            }

            //加入標準數學加法
            if (mLogicBox.LogicType == LogicBoxType.L_ARITHMETIC && mArithmeticDataList.Count == 0)
            {
                // A fresh box gets one default row; isAdd true also records it in the list.
                AddOneArithmetic(null, true);
            }

            //很重要!!! 因為XAML無法使用LogicBoxObj綁定變數, 會造成CmbVarInit沒有初始化
            ArithmeticItem itemVar = this.stackPanel.Children[0] as ArithmeticItem;
            if (itemVar != null)
            {
                InitAutoVariable(itemVar);
            }
        }

        /// <summary>
        /// A new row takes Index = Count and bumps Count. A loaded row relinks its globals and
        /// lifts Count above its index. Example: stored count 2 with loaded indices 0, 1 and 4 ends
        /// with Count 5, so the next new row gets index 5.
        /// </summary>
        private void AddOneArithmetic(ArithmeticItemDataObj dataObj, bool isAdd)
        {
            ArithmeticItem item = new ArithmeticItem();

            //很重要!!! 因為XAML無法使用TitleTextControl.GetTitleCmbVariable綁定, 會造成CmbVarInit沒有初始化
            item.CmbRes = titleControl.getCmbVar();

            if (dataObj == null)
            {
                dataObj = new ArithmeticItemDataObj();
                dataObj.Index = Count;
                Count++;
            }
            else
            {
                dataObj.FixGlobalLink();
                if (dataObj.Index >= Count)
                {
                    Count = dataObj.Index + 1;
                }
            }
            item.ArithmeticItemData = dataObj;
            item.DeleteEvent += Item_DeleteEvent;

            // Loaded rows are appended. An added row goes before the last control, so with rows A
            // and B a new row lands between them.
            if (this.stackPanel.Children.Count == 0 || !isAdd)
            {
                this.stackPanel.Children.Add(item);
            }
            else
            {
                this.stackPanel.Children.Insert(this.stackPanel.Children.Count - 1, item);
            }
            // Loaded objects already sit in mArithmeticDataList from deserialization, so only new
            // ones are added here, at the same position as in the panel.
            if (isAdd)
            {
                // The list insert uses the panel index so both orders stay the same.
                this.mArithmeticDataList.Insert(this.stackPanel.Children.IndexOf(item), dataObj);
                UpdateStackPanelHeight();
            }
        }

        /// <summary>
        /// Each counted row is 30 units tall; a Count of 3 gives a height of 90.
        /// </summary>
        private void UpdateStackPanelHeight()
        {
            this.Height = Count * 30;
        }

        /// <summary>
        /// Adds a fresh row, just like the default row in InitData.
        /// </summary>
        private void AddItem_AddEvent(object sender, EventArgs e)
        {
            AddOneArithmetic(null, true);
        }

        /// <summary>
        /// Deletes are ignored while only one row remains, so a box keeps at least one row.
        /// Survivors are renumbered from 0. Example: deleting the middle of indices 0, 1, 2 leaves
        /// 0 and 1, Count 2 and height 60.
        /// </summary>
        private void Item_DeleteEvent(object sender, EventArgs e)
        {
            ArithmeticItem item = sender as ArithmeticItem;

            if (item != null && this.mArithmeticDataList.Count > 1)
            {
                this.mArithmeticDataList.Remove(item.ArithmeticItemData);
                this.stackPanel.Children.Remove(item);
                for (int j = 0; j < this.mArithmeticDataList.Count; j++)
                {
                    this.mArithmeticDataList[j].Index = j;
                }
                Count = mArithmeticDataList.Count;

                UpdateStackPanelHeight();
            }
        }

        /// <summary>
        /// Stops early if the base save fails. The count is written before the rows are checked,
        /// but the list is serialized only when every row passes. The result of the serialization
        /// is returned.
        /// </summary>
        public override bool SaveData()
        {
            bool isOK = base.SaveData();
            if (!isOK)
            {
                return isOK;
            }


            mLogicBox.SetDataInt(KEY_COUNT, Count);

            foreach (UIElement item in this.stackPanel.Children)
            {
                ArithmeticItem arithmeticItem = item as ArithmeticItem;
                if (arithmeticItem != null)
                {
                    if (!arithmeticItem.CheckValidation())
                    {
                        isOK = false;
                        break;
                    }
                }
            }
            if (isOK)
            {
                isOK = this.SetSerializeObj(KEY_ARITHMETIC_DATA_LIST, mArithmeticDataList);
            }
            return isOK;
        }

        /// <summary>
        /// Applies the row checks only when the base validation passes, and stops at the first
        /// failing row.
        /// </summary>
        protected override bool DoValidation()
        {
            bool isOK = base.DoValidation();
            if (isOK)
            {
                foreach (UIElement item in this.stackPanel.Children)
                {
                    var arithmeticItem = item as ArithmeticItem;
                    if (arithmeticItem != null)
                    {
                        if (!arithmeticItem.CheckValidation())
                        {
                            isOK = false;
                            break;
                        }
                    }
                }
            }
            return isOK;
        }

        /// <summary>
        /// Forwards the variable refresh to every row control.
        /// </summary>
        public override void UpdateVariable()
        {
            foreach (object item in this.stackPanel.Children)
            {
                ArithmeticItem item2 = item as ArithmeticItem;
                if (item2 != null)
                {
                    item2.UpdateVariable();
                }
            }
        }

        /// <summary>
        /// Names the runtime routine for this box type.
        /// </summary>
        public override string GetZenveVo_ProcessName()
        {
            return "FM_ArithmeticRun";
        }
        /// <summary>
        /// Yields a bare ";" while the task or module ID is 0. Otherwise each row's init line is
        /// followed by the module init call, indexed from zero: ModuleID 3 uses gFCModule[2].
        /// </summary>
        public override string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0)
                return ";";

            StringBuilder sb = new StringBuilder();
            foreach (ArithmeticItemDataObj item in this.mArithmeticDataList)
            {
                sb.AppendLine(item.GetZenveVo_Init());
            }
            sb.AppendFormat("FM_ArithmeticInit(&gFCModule[{0}]);", (ModuleID - 1));
            return sb.ToString();
        }

        /// <summary>
        /// An invalid setup produces only an error comment. Rows whose result is not Integer emit
        /// nothing. A constant operand is emitted as its literal Value text, and a variable operand
        /// as its generated name. An operator outside the switch leaves opStr empty.
        /// </summary>
        public override Paragraph GetZenveVo_Source()
        {
            Paragraph para = new Paragraph();

            if (!this.DoValidation())
            {
                AddSource_Comment(para, "//Setting Error!");

                return para;
            }

            foreach (ArithmeticItemDataObj item in this.mArithmeticDataList)
            {
                string opStr = "";
                string aStr = "";
                string bStr = "";

                // Only integer results produce a line.
                if (item.VarRes.Type == DataTypeEnum.Integer)
                {
                    if (item.VarA.IsConst)
                    {
                        aStr = item.VarA.Value;
                    }
                    else
                    {
                        aStr = LBViewBase.GetVariableSourceCode(item.VarA, true);
                    }

                    switch (item.AOP)
                    {
                        case ArithmeticOp.ADD: opStr = "+"; break;
                        case ArithmeticOp.MINUS: opStr = "-"; break;
                        case ArithmeticOp.MULTI: opStr = "*"; break;
                        case ArithmeticOp.DIVIDE: opStr = "/"; break;
                        case ArithmeticOp.MOD: opStr = "%"; break;
                        case ArithmeticOp.AND: opStr = "&"; break;
                        case ArithmeticOp.OR: opStr = "|"; break;
                        case ArithmeticOp.XOR: opStr = "^"; break;
                    }

                    if (item.VarB.IsConst)
                    {
                        bStr = item.VarB.Value;
                    }
                    else
                    {
                        bStr = LBViewBase.GetVariableSourceCode(item.VarB, true);
                    }

                    para.Inlines.Add(new Run(LBViewBase.GetVariableSourceCode(item.VarRes, true)) { Foreground = SOURCE_BRUSH_VALUE });
                    para.Inlines.Add(new Run(" = ") { Foreground = SOURCE_BRUSH_CODE });

                    AddSource_CommonOperate(para, aStr, opStr, bStr);

                    para.Inlines.Add(new Run(";") { Foreground = SOURCE_BRUSH_CODE });
                }
            }
            return para;
        }

        /// <summary>
        /// Mirrors GetZenveVo_Source, but uses a # comment on error.
        /// </summary>
        public override Paragraph GetZenveVo_PythonSource()
        {
            Paragraph para = new Paragraph();

            if (!this.DoValidation())
            {
                AddSource_Comment(para, "#Setting Error!");

                return para;
            }

            // Rows are emitted in list order, which matches the panel order.
            foreach (ArithmeticItemDataObj item in this.mArithmeticDataList)
            {
                string opStr = "";
                string aStr = "";
                string bStr = "";

                if (item.VarRes.Type == DataTypeEnum.Integer)
                {
                    if (item.VarA.IsConst)
                    {
                        aStr = item.VarA.Value;
                    }
                    else
                    {
                        aStr = LBViewBase.GetVariableSourceCode(item.VarA, true);
                    }

                    switch (item.AOP)
                    {
                        case ArithmeticOp.ADD: opStr = "+"; break;
                        case ArithmeticOp.MINUS: opStr = "-"; break;
                        case ArithmeticOp.MULTI: opStr = "*"; break;
                        // Division maps to Python floor division, so the result stays an integer
                        // as in the C-style output.
                        case ArithmeticOp.DIVIDE: opStr = "//"; break;
                        case ArithmeticOp.MOD: opStr = "%"; break;
                        case ArithmeticOp.AND: opStr = "&"; break;
                        case ArithmeticOp.OR: opStr = "|"; break;
                        case ArithmeticOp.XOR: opStr = "^"; break;
                    }

                    if (item.VarB.IsConst)
                    {
                        bStr = item.VarB.Value;
                    }
                    else
                    {
                        bStr = LBViewBase.GetVariableSourceCode(item.VarB, true);
                    }

                    // The Python line is the same expression without the trailing semicolon, with
                    // the integer division operator.
                    para.Inlines.Add(new Run(LBViewBase.GetVariableSourceCode(item.VarRes, true)) { Foreground = SOURCE_BRUSH_VALUE });
                    para.Inlines.Add(new Run(" = ") { Foreground = SOURCE_BRUSH_CODE });

                    AddSource_CommonOperate(para, aStr, opStr, bStr);
                }
            }
            return para;
        }
    }
}
