/*
 * Builds and emits an assignment block that copies a variable or constant into a writable
 * variable. InitData loads both operands from the logic box under two keys, refills the combo
 * boxes and selects the stored values. DoValidation reads the selections back, and SaveData writes
 * them to the logic box only when validation passes. getEquationSource turns the operands into
 * text: display names for the shown C and Python source, or code variables for the generated init
 * code. GetZenveVo_Init emits a plain assignment for integers or a free-and-strdup pair for
 * strings, then the module init call.
 */
namespace ArduinoVP.CodeBlock.LogicBox {
    using ArduinoVP.CodeBlock.DataType;
    using CommUtil;
    using System;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;


    /// <summary>
    /// LBView_Equation.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LBView_Equation : LBViewBase {

        #region Const

        /// <summary>
        /// Keys under which the two operands are stored in and read back from the logic box, so
        /// SaveData and InitData must use the same pair.
        /// </summary>
        public static readonly string KEY_EQ_A = "LB_EQUATION_A";
        public static readonly string KEY_EQ_B = "LB_EQUATION_B";
        #endregion




        #region Properties

        /// <summary>
        /// Target of the assignment; once validation succeeds it is neither constant nor read-only.
        /// </summary>
        public VariableObj EquationA { get; set; }

        /// <summary>
        /// Source of the assignment; validation reads it with EquationA's type as the filter.
        /// </summary>
        public VariableObj EquationB { get; set; }

        #endregion



        #region Constructor

        public LBView_Equation()
            : base() {
            InitializeComponent();

            // Fills both combo boxes at construction so they already hold items before InitData
            // selects saved values.
            UpdateVariable();
        }

        #endregion



        #region LBViewBase members

        protected override void InitNodeView()
        {
            if (this.mViewModel == null) {
                return;
            }

            InitNodeViewStyle_Arithmetic("LB_Equation", true, false);
        }


        public override void InitData(bool isOnlyUpdateValue) {
            base.InitData(isOnlyUpdateValue);

            // Control block 's data
            LogicType = LogicBoxType.L_EQUATION;//Chapter 2. 기본코드 중 No.8

            // Either operand can be null for a new block, in which case getEquationSource returns
            // false.
            EquationA = mLogicBox.GetDataObject<VariableObj>(KEY_EQ_A);
            EquationB = mLogicBox.GetDataObject<VariableObj>(KEY_EQ_B);
            // Refilled before ShowContent so the boxes contain the variables that ShowContent then
            // selects.
            UpdateVariable();
            ShowContent();
        }

        private void ShowContent() {

            CommonDataObj.CommonSetVarComboBox(EquationA, cmbEquationA);
            CommonDataObj.CommonSetVarComboBox(EquationB, cmbEquationB);

        }


        public override bool SaveData() {
            bool ok = base.SaveData();
            // A base failure returns at once, without checking this block's own boxes.
            if (!ok) return ok;

            ok = DoValidation();
            if (ok) {
                // Operands are stored only after DoValidation has replaced them with the current
                // combo-box selections.
                mLogicBox.SetDataObject<VariableObj>(KEY_EQ_A, EquationA);
                mLogicBox.SetDataObject<VariableObj>(KEY_EQ_B, EquationB);
            }

            return ok;
        }


        protected override bool DoValidation() {
            bool ok = base.DoValidation();

            if (ok) {
                VariableObj obj = this.EquationA;
                // Any type is accepted for the target; obj starts as the current value and is
                // replaced by the selection on success.
                ok = gDataObj.GetVariableObjFromComboBox(cmbEquationA, DataTypeEnum.All, ref obj);
                if (ok) {
                    // A constant or read-only target cannot be assigned, so validation fails and
                    // EquationA keeps its previous value.
                    if (obj.IsConst || obj.IsReadonly) {
                        ok = false;
                    } else {
                        this.EquationA = obj;

                        obj = this.EquationB;
                        // The source box is read with the target's type as the filter, so the
                        // source is checked against the type just chosen for A.
                        ok = gDataObj.GetVariableObjFromComboBox(cmbEquationB, this.EquationA.Type, ref obj);
                        if (ok) {
                            this.EquationB = obj;
                        }
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Only writable variables are offered for the target, while the source box is filled
        /// without that restriction.
        /// </summary>
        public override void UpdateVariable()
        {
            //Chapter 2. Operator block . 연산조작자 블록 모듈화 
            gDataObj.FillVariableNameInComboBoxWithType(cmbEquationA, DataTypeEnum.All, VariableRWType.Write);
            gDataObj.FillVariableNameInComboBoxWithType(cmbEquationB, DataTypeEnum.All);
        }


        public override string GetZenveVo_ProcessName() {
            return "FM_ArithmeticRun";
        }

        public override string GetZenveVo_Init() {
            // A block that has no task or module yet emits only an empty statement.
            if (this.TaskID == 0 || this.ModuleID == 0)
                return ";";

            string varA = "";
            string varB = "";
            StringBuilder sb = new StringBuilder();
            // isShow is left false here, so code variable names are used instead of display names.
            getEquationSource(ref varA, ref varB);
            // An integer is assigned. A string frees the old target buffer and duplicates the
            // source with strdup, so each assignment owns its own copy. The free-then-NULL order
            // leaves the target NULL when the source is NULL.
            if (this.EquationA.Type == DataTypeEnum.Integer)
            {
                sb.AppendFormat("{0} = {1};\r\n", varA, varB);
            }
            else
            {
                sb.AppendFormat("if ({0} != NULL) {{ free({0}); {0}=NULL; }}\r\n", varA);
                sb.AppendFormat("if ({1} != NULL) {{ {0} = strdup({1}); }}\r\n", varA, varB);
            }
            // ModuleID is 1-based, so for example module 3 indexes gFCModule[2].
            sb.AppendFormat("FM_ArithmeticInit(&gFCModule[{0}]);", this.ModuleID - 1);
            return sb.ToString();
        }

        /// <summary>
        /// Returns false when an operand is missing, the target is constant, or the target type is
        /// neither Integer nor String. isShow picks display names over code variables; a constant
        /// source becomes its literal value in either mode.
        /// </summary>
        private bool getEquationSource(ref string varA, ref string varB, bool isShow = false)
        {
            bool ok = false;
            if ((this.EquationA == null) || (this.EquationB == null))
            {
                return ok;
            }

            if (this.EquationA.IsConst)
            {
                return ok;
            }

            if (this.EquationA.Type == DataTypeEnum.Integer)
            {
                if (isShow)
                    varA = this.EquationA.Name;
                else
                    varA = this.EquationA.GetCodeVariable();

                if (this.EquationB.IsConst)
                {
                    // Integer constants are emitted as their stored text without quotes, so a
                    // value of 5 gives "A = 5".
                    varB = this.EquationB.Value;
                }
                else
                {
                    if (isShow)
                        varB = this.EquationB.Name;
                    else
                        varB = this.EquationB.GetCodeVariable();
                }
                ok = true;
            }
            else if (this.EquationA.Type == DataTypeEnum.String)
            {
                if (isShow)
                    varA = this.EquationA.Name;
                else
                    varA = this.EquationA.GetCodeVariable();

                if (this.EquationB.IsConst)
                {
                    // String constants are wrapped in quotes, with quotes and backslashes inside
                    // the value escaped.
                    varB = string.Format("\"{0}\"", VariableObj.EscapeCText(this.EquationB.Value));
                }
                else
                {
                    if (isShow)
                        varB = this.EquationB.Name;
                    else
                        varB = this.EquationB.GetCodeVariable();
                }
                ok = true;
            }
            return ok;
        }

        public override Paragraph GetZenveVo_Source() {
            Paragraph line = new Paragraph();
            // Invalid settings produce a single comment line instead of code.
            if (!DoValidation()) {
                AddSource_Comment(line, "//Setting Error!");
                return line;
            }

            string varA = "";
            string varB = "";
            // Display names are used, so the shown source reads with the names the user picked.
            getEquationSource(ref varA, ref varB, true);

            AddSource_Equation(line, varA, varB);

            return line;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            Paragraph line = new Paragraph();
            if (!DoValidation()) {
                AddSource_Comment(line, "#Setting Error!");
                return line;
            }

            string varA = "";
            string varB = "";
            getEquationSource(ref varA, ref varB, true);

            // The Python line is built directly from three runs (target, equals sign, source),
            // coloured as value, code and value.
            line.Inlines.Add(new Run(varA) { Foreground = SOURCE_BRUSH_VALUE });
            line.Inlines.Add(new Run(" = ") { Foreground = SOURCE_BRUSH_CODE });
            line.Inlines.Add(new Run(varB) { Foreground = SOURCE_BRUSH_VALUE });
            return line;
        }

        #endregion
    }
}
