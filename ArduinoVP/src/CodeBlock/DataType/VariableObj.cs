/*
 * Describes a variable or constant of the visual program and turns it into Arduino C text.
 * DataTypeBase subclasses list the operators each data type allows, and
 * VariableObj.DataTypeFactory builds them. Every VariableObj draws a UID from one static counter
 * shared by all instances. That UID names the generated global for non-system variables.
 * GetCodeDeclaration, GetCodeInitial and the GetCode getters build declaration, initialisation and
 * expression text from Type, Value, IsConst and IsSystemVar.
 */
using System;
using System.Collections.Generic;
using CommUtil;

namespace ArduinoVP.CodeBlock.DataType
{
    /// <summary>
    /// Holds a data type and the operator symbols allowed on it. Subclasses must call Init in their
    /// constructor; until then Type keeps its default and OperatorList is null.
    /// </summary>
    public class DataTypeBase
    {
        protected DataTypeEnum type;
        protected IList<string> operatorList;

        protected void Init(DataTypeEnum t, IList<string> opList)
        {
            type = t;
            operatorList = opList;
        }

        public DataTypeEnum Type 
        {
            get { return type; }
        }

        public IList<string> OperatorList
        {
            get { return operatorList; }
        }
    }

    /// <summary>
    /// String values allow only the "+" operator, while integers allow all four arithmetic
    /// operators.
    /// </summary>
    class DataType_String : DataTypeBase
    {
        public DataType_String()
        {
            List<string> opList = new List<string>();
            opList.Add("+");
            Init(DataTypeEnum.String, opList);
        }
    }
    class DataType_Integer : DataTypeBase
    {
        public DataType_Integer()
        {
            List<string> opList = new List<string>();
            opList.Add("+"); opList.Add("-"); opList.Add("*"); opList.Add("/");
            Init(DataTypeEnum.Integer, opList);
        }
    }

    public class VariableObj
    {
        /// <summary>
        /// These are the limits of a signed 16-bit value, the same range as the int16_t that
        /// GetCodeDeclaration emits for integers.
        /// </summary>
        public static readonly int MIN_INT_VALUE = -32768;
        public static readonly int MAX_INT_VALUE = 32767;
        public static readonly int MAX_UNSIGNED_INT_VALUE = 65535;

        private uint mUID;
        public DataTypeEnum Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsConst { get; set; }
        public bool IsSystemVar {get; set;}
        public bool IsReadonly { get; set; }
        public uint UID
        {
            get { return mUID; }
            // Raising the shared counter to an assigned UID stops later new objects from reusing
            // it. For example, after UID 40 is set on a loaded variable, the next constructed
            // VariableObj gets 41.
            set { if (value > mVarID) mVarID = value; mUID = value; }
        }

        /// <summary>
        /// Holds the last UID handed out, so after VarID_Reset the next new object gets UID 1.
        /// </summary>
        static uint mVarID = 0;
        public static void VarID_Reset() { mVarID = 0; }
        public static void SetVarID(uint v) { mVarID = v; }

        public VariableObj()
        {

            Type = DataTypeEnum.Integer;
            Value = "0";
            IsConst = false;
            IsSystemVar = false;
            // The counter is pre-incremented, so UIDs start at 1 and stay distinct unless the
            // counter is reset or set lower.
            mUID = ++mVarID;
        }

        public VariableObj(string name, DataTypeEnum t, bool isSystemVar)
            :this()
        {
            this.Name = name;
            this.Type = t;
            this.IsSystemVar = isSystemVar;
        }

        /// <summary>
        /// Builds a new operator-list object on each call and returns null for any type other than
        /// String or Integer.
        /// </summary>
        public static DataTypeBase DataTypeFactory(DataTypeEnum type)
        {
            DataTypeBase dataObj = null;

            switch (type)
            {
                case DataTypeEnum.String:
                    dataObj = new DataType_String();
                    break;
                case DataTypeEnum.Integer:
                    dataObj = new DataType_Integer();
                    break;
            }

            return dataObj;
        }

        public static Boolean IsIntegerValidate(int val)
        {
            return (val >= MIN_INT_VALUE && val <= MAX_INT_VALUE);
        }

        public override string ToString()
        {
            return Name;
        }

        public Boolean IsUID_Match(VariableObj varObj)
        {
            Boolean isMatch = false;

            if (varObj == null)
            {
                return isMatch;
            }

            // Identity is the UID alone; name, type and value are not compared.
            isMatch = (mUID == varObj.mUID);

            return isMatch;
        }

        //// --------------------------------
        //// Member functions for code block, command block use these function to get code string

        public string GetCodeVariable()
        {
            if (IsSystemVar)
            {
                return string.Format("gVar_{0}", Name);
            }
            else
            {
                // The UID is written as at least four upper-case hex digits: UID 26 gives
                // gVar_001A and UID 70000 gives gVar_11170.
                return string.Format("gVar_{0:X4}", mUID);
            }
        }

        public string GetCodeVariableOrConst()
        {
            if (IsConst)
            {
                // Integer constants are emitted exactly as Value holds them, without parsing. Any
                // other constant becomes a quoted, escaped C string, so the text a"b becomes
                // "a\"b".
                if (Type == DataTypeEnum.Integer)
                    return Value;
                else
                    return string.Format("\"{0}\"", EscapeCText(Value));
            }

            return GetCodeVariable();
        }

        /// <summary>
        /// Text for inside a C string literal: a backslash or double quote gets a backslash before
        /// it, so the text stays one literal.
        /// </summary>
        public static string EscapeCText(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        public string GetCodeDeclaration()
        {
            string codeDeclare = "";

            if (Type == DataTypeEnum.Integer)
            {
                // The declaration only zeroes or nulls the global; GetCodeInitial supplies the
                // starting value.
                codeDeclare = string.Format("int16_t {0}=0;", GetCodeVariable());
            }
            else
            {
                codeDeclare = string.Format("char* {0}=NULL;", GetCodeVariable());
            }

            return codeDeclare;
        }

        public string GetCodeInitial()
        {
            string codeInitial = "";

            if (Type == DataTypeEnum.Integer)
            {
                // Value is parsed rather than copied, so the emitted number is what ParseInt32
                // returns with 0 as its default, never raw text.
                int val = StringUtil.ParseInt32(Value, 0);
                codeInitial = string.Format("{0}={1};",
                                            GetCodeVariable(), val);
            }
            else
            {
                // strdup gives the char* its own heap copy of the literal, which replaces the NULL
                // set by GetCodeDeclaration.
                codeInitial = string.Format("{0}=strdup(\"{1}\");",
                            GetCodeVariable(), EscapeCText(Value));
                
            }

            return codeInitial;
        }

        public string GetCodeVariable_IntType()
        {
            return GetCodeVariable_IntType(0);
        }

        public string GetCodeVariable_IntType(int defVal)
        {
            return GetCodeVariable_IntType(defVal, false);
        }

        /// <summary>
        /// Returns a constant's parsed value, an integer variable's Name when isShowSource is set
        /// or its generated identifier otherwise, and an empty string for a non-constant string
        /// variable.
        /// </summary>
        public string GetCodeVariable_IntType(int defVal, bool isShowSource)
        {
            string codeParamVar = "";

            if (IsConst)
            {
                codeParamVar = StringUtil.ParseInt32(Value, defVal).ToString();
            }
            else if (Type == DataTypeEnum.Integer)
            {
                if (isShowSource)
                {
                    codeParamVar = Name;
                }
                else
                {
                    codeParamVar = GetCodeVariable();
                }
            }

            return codeParamVar;
        }

        public int GetIntValue()
        {
            return GetIntValue(0);
        }

        public int GetIntValue(int defVal)
        {
            return StringUtil.ParseInt32(Value, defVal);
        }
    }
}
