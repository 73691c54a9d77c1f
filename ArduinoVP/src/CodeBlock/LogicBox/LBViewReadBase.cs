using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// A box that reads a sensor or a pin into a writable integer variable, picked in the title's
    /// variable combo. Its C init is FM_&lt;ReadName&gt;Init(&amp;gFCModule[n], [pin, ]&amp;var) and
    /// its run function FM_&lt;ReadName&gt;Run; ReadName is the name in the firmware's FM_
    /// functions, e.g. DistanceSensor.
    /// </summary>
    public abstract class LBViewReadBase : LBViewBase
    {
        public static readonly string KEY_READ_VAR = "LB_READ_VAR";

        public VariableObj ReadVar { get; set; }

        /// <summary>
        /// A second integer that the box keeps, picked in BodyVarCombo and stored under
        /// BodyVarKey, where its body has one (the pin to read, or a second value's variable).
        /// </summary>
        protected VariableObj BodyVar;
        protected virtual ComboBox BodyVarCombo => null;
        protected virtual string BodyVarKey => null;

        protected readonly string TitleKey;
        protected readonly string ReadName;
        private readonly byte mPlayType;
        private readonly int mPin;

        /// <summary>
        /// playType is the board's debug-play subtype, 0 where the board has none; pin is the pin
        /// that a state box reads, -1 for a sensor whose FM_ call knows its pin.
        /// </summary>
        protected LBViewReadBase(LogicBoxType type, string titleKey, string readName, byte playType, int pin = -1)
        {
            LogicType = type;
            TitleKey = titleKey;
            ReadName = readName;
            mPlayType = playType;
            mPin = pin;
        }

        /// <summary>
        /// The pin that the box reads, as code (or for the source view); null when the box has
        /// none.
        /// </summary>
        protected virtual string GetPinCode(bool isShowSource)
        {
            return mPin < 0 ? null : mPin.ToString();
        }

        /// <summary>
        /// The board's debug-play subtype and its parameters, read once the box is valid; only
        /// asked for where the box has a subtype.
        /// </summary>
        protected virtual byte[] DebugPlayData
        {
            get { return new[] { mPlayType }; }
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;
            InitNodeViewStyle_Module(TitleKey, true, true, mPlayType != 0);
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);
            ReadVar = mLogicBox.GetDataObject<VariableObj>(KEY_READ_VAR);
            UpdateVariable();
            CommonDataObj.CommonSetVarComboBox(ReadVar, titleControl.getCmbVar());
            if (BodyVarCombo != null)
            {
                BodyVar = mLogicBox.GetDataObject<VariableObj>(BodyVarKey);
                CommonDataObj.CommonSetVarComboBox(BodyVar, BodyVarCombo);
            }
        }

        public override bool SaveData()
        {
            bool isOk = base.SaveData() && DoValidation();
            if (isOk)
            {
                mLogicBox.SetDataObject<VariableObj>(KEY_READ_VAR, ReadVar);
                if (BodyVarCombo != null)
                    mLogicBox.SetDataObject<VariableObj>(BodyVarKey, BodyVar);
            }
            return isOk;
        }

        protected override bool DoValidation()
        {
            VariableObj obj = ReadVar;
            bool isOk = base.DoValidation() && gDataObj.GetVariableObjFromComboBox(titleControl.getCmbVar(), DataTypeEnum.Integer, ref obj);
            if (isOk)
            {
                ReadVar = obj;
                obj = BodyVar;
                isOk = BodyVarCombo == null || gDataObj.GetVariableObjFromComboBox(BodyVarCombo, DataTypeEnum.Integer, ref obj);
                if (isOk)
                    BodyVar = obj;
            }
            return isOk;
        }

        public override void UpdateVariable()
        {
            gDataObj.FillVariableNameInComboBoxWithType(titleControl.getCmbVar(), DataTypeEnum.Integer, VariableRWType.Write);
        }

        public override string GetZenveVo_ProcessName()
        {
            return "FM_" + ReadName + "Run";
        }

        /// <summary>
        /// The arguments after the module: the pin, if any, and the variables that get the values.
        /// </summary>
        protected virtual string GetInitArgs()
        {
            string pin = GetPinCode(false);
            return (pin == null ? "" : pin + ", ") + "&" + ReadVar.GetCodeVariable();
        }

        public override string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0)
                return ";";
            return string.Format("FM_{0}Init(&gFCModule[{1}], {2});", ReadName, ModuleID - 1, GetInitArgs());
        }

        public override byte[] GetDebugPlayCmd()
        {
            if (mPlayType == 0 || !DoValidation())
                return null;
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
            byte[] data = DebugPlayData;
            ms.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        protected virtual void AddSource_Read(Paragraph p)
        {
            string pin = GetPinCode(true);
            if (pin != null)
                AddSource_DigitalRead(p, ReadVar.Name, pin);
            else
                AddSource_Code(p, string.Format("{0} = {1}Read();", ReadVar.Name, ReadName));
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph p = new Paragraph();
            if (!DoValidation())
                AddSource_Comment(p, "//Setting Error!");
            else
                AddSource_Read(p);
            return p;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
