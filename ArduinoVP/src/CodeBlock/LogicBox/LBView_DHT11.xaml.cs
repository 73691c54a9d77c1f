/*
 * Reads the DHT11 sensor. The base class handles the title's variable, which receives the
 * temperature. The base also handles the body variable through the BodyVarCombo and BodyVarKey
 * overrides: it comes from cmbHumidity, is stored under KEY_HUMIDITY_VAR and receives the
 * humidity.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Reads the DHT11 sensor: the temperature into the title's variable, the humidity into the
    /// body's.
    /// </summary>
    public partial class LBView_DHT11 : LBViewReadBase
    {
        public static readonly string KEY_HUMIDITY_VAR = "LB_HUMIDITY_VAR";

        protected override ComboBox BodyVarCombo => cmbHumidity;
        protected override string BodyVarKey => KEY_HUMIDITY_VAR;

        public LBView_DHT11()
            : base(LogicBoxType.M_TEMP_HUM_DHT11, "LB_HT_Module", "DHT11", ArduinoProtocol.DBG_PLAY_DH11_READ)
        {
            InitializeComponent();
            UpdateVariable();
        }

        public override void UpdateVariable()
        {
            base.UpdateVariable();
            // The humidity combo lists only integer variables that can be written.
            gDataObj.FillVariableNameInComboBoxWithType(cmbHumidity, DataTypeEnum.Integer, VariableRWType.Write);
        }

        protected override string GetInitArgs()
        {
            // The humidity variable's address is appended after the base class's init arguments,
            // so the generated init receives both targets.
            return base.GetInitArgs() + ", &" + BodyVar.GetCodeVariable();
        }

        protected override void AddSource_Read(Paragraph p)
        {
            AddSource_Code(p, string.Format("{0} = DHT11ReadTemperature();", ReadVar.Name));
            AddSource_Code(p, string.Format("{0} = DHT11ReadHumidity();", BodyVar.Name));
        }
    }
}
