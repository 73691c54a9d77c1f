/*
 * Reads a digital level into the title's variable, which the base class manages. The body variable
 * is the pin: it comes from cmbPin, a combo of integer variables stored under KEY_DR_PIN, and both
 * the generated code and the debug-play data read it.
 */
using System.Windows.Controls;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the level of a pin that the user picks, as LBView_DigitalWrite writes one, into a
    /// variable.
    /// </summary>
    public partial class LBView_DigitalRead : LBViewReadBase
    {
        public static readonly string KEY_DR_PIN = "LB_DR_PIN";

        protected override ComboBox BodyVarCombo => cmbPin;
        protected override string BodyVarKey => KEY_DR_PIN;

        public LBView_DigitalRead()
            : base(LogicBoxType.M_DIGITAL_READ, "MW_Digital_Read", "DigitalRead", ArduinoProtocol.DBG_PLAY_DIGITAL_READ)
        {
            InitializeComponent();
            UpdateVariable();
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;
            // It is shown in the function style, unlike the module-styled sensor boxes.
            InitNodeViewStyle_Function(TitleKey, true, true, true);
        }

        public override void UpdateVariable()
        {
            base.UpdateVariable();
            gDataObj.FillVariableNameInComboBoxWithType(cmbPin, DataTypeEnum.Integer);
        }

        protected override string GetPinCode(bool isShowSource)
        {
            // The same 4 is passed to GetIntValue in DebugPlayData, so the source and the debug
            // play get the pin in the same way.
            return BodyVar.GetCodeVariable_IntType(4, isShowSource);
        }

        protected override byte[] DebugPlayData
        {
            // The command byte is followed by the pin value cast to a byte, so only its low 8 bits
            // are sent.
            get { return new[] { ArduinoProtocol.DBG_PLAY_DIGITAL_READ, (byte)BodyVar.GetIntValue(4) }; }
        }
    }
}
