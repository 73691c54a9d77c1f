/*
 * A logic-box view for a two-LED headlight module. It loads a stored version and a bit-packed LED
 * value from the logic box, shows that value in two checkboxes, and on validation packs the
 * checkboxes back into the value. The packed value and the configured pin numbers then feed the
 * generated init call, the per-LED digitalWrite source, the Python variant and a debug-play byte
 * command. InitData must run first so that HeadLED_Version is set, because the init call and the
 * repacking happen only for version 1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NLog;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_Headlight.xaml 的互動邏輯
    /// </summary>
    public partial class LBView_Headlight : LBViewBase
    {
        public static readonly int HEAD_LED_VERSION = 1;    // Arduino side program version

        /// <summary>
        /// Pin numbers come from application settings and are read once, when the type is
        /// initialized.
        /// </summary>
        private static readonly int HL_PINA_NO = ArduinoVP.Properties.Settings.Default.PinHeadLight1;
        private static readonly int HL_PINB_NO = ArduinoVP.Properties.Settings.Default.PinHeadLight2;

        public static readonly string KEY_HEAD_LED_VERSION = "LB_HEAD_LED_VERSION";
        public static readonly string KEY_HEAD_LED_VALUE = "LB_HEAD_LED_VALUE";
      
        public int HeadLED_Value { get; set; }
        public int HeadLED_Version { get; set; }

        public LBView_Headlight()
        {
            InitializeComponent();

        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;
            InitNodeViewStyle_Module("MW_Headlight");            
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);

            LogicType = LogicBoxType.M_HEADLIGHT;

            //根据相关的Key获取LogicBox中各种的参数
            HeadLED_Value = mLogicBox.GetDataInt(KEY_HEAD_LED_VALUE, 0);
            // A default of -1 marks a box saved without a version; it is stamped with the current
            // HEAD_LED_VERSION and written back so that later loads find it.
            HeadLED_Version = mLogicBox.GetDataInt(KEY_HEAD_LED_VERSION, -1);

            if (HeadLED_Version == -1)
            {
                HeadLED_Version = HEAD_LED_VERSION;
                mLogicBox.SetDataInt(KEY_HEAD_LED_VERSION, HeadLED_Version);
            }

            UpdateVariable();

            ShowContent();
        }

        private void ShowContent()
        {
            var v = HeadLED_Value;
            // Bit 1 (0x02) drives LED1 and bit 0 (0x01) drives LED2, so a value of 2 checks only
            // LED1 and 3 checks both.
            chkLed1.IsChecked = ((v & 0x02) != 0);
            chkLed2.IsChecked = ((v & 0x01) != 0);
        }

        public override bool SaveData()
        {
            var ret = base.SaveData();
            if (!ret)
                return ret;

            ret = DoValidation();

            if (ret)
            {
                // Stored data is written only when the version is positive; otherwise the logic
                // box keeps what it already had.
                if (HeadLED_Version > 0)
                {
                    mLogicBox.SetDataInt(KEY_HEAD_LED_VERSION, HeadLED_Version);
                    mLogicBox.SetDataInt(KEY_HEAD_LED_VALUE, HeadLED_Value);
                }
            }

            return ret;
        }

        protected override bool DoValidation()
        {
            var ret = base.DoValidation();
            // Repacking happens only for version 1; other versions keep the HeadLED_Value loaded
            // in InitData.
            if (ret && HeadLED_Version == 1)
            {
                int v = 0;
                if (chkLed1.IsChecked == true)
                    v |= (1 << 0);
                // LED1's bit is set first and then shifted up, so LED1 lands in bit 1 and LED2 in
                // bit 0, matching ShowContent: LED1 alone gives 0b10 = 2.
                v <<= 1;
                if (chkLed2.IsChecked == true)
                    v |= (1 << 0);

                HeadLED_Value = v;
            }

            return ret;
        }

        public override void UpdateVariable()
        {
        }

        public override string GetZenveVo_ProcessName()
        {
            return "FM_HeadlightRun";
        }

        public override string GetZenveVo_Init()
        {
            //数据不正确时，返回";"
            if (TaskID == 0 || ModuleID == 0)
                return ";";

            //添加GetZenveVo_Init()返回的内容
            if (HeadLED_Version == 1)
                return String.Format("FM_HeadlightInit(&gFCModule[{0}], {1}, {2}, {3});", ModuleID - 1, HL_PINA_NO, HL_PINB_NO, HeadLED_Value);
            // Any version other than 1 gets the same empty statement as missing task or module
            // IDs.
            return ";";
        }

        public override Paragraph GetZenveVo_Source()
        {
            //根据设置参数生成C Code
            Paragraph sourceParagraph = new Paragraph();

            // Besides checking, DoValidation also refreshes HeadLED_Value from the checkboxes.
            if (!DoValidation())
            {
                AddSource_Comment(sourceParagraph, "//Setting Error!");
                return sourceParagraph;
            }

            AddSource_DigitalWrite(sourceParagraph, "LED1", chkLed1.IsChecked == true ? "HIGH" : "LOW");
            AddSource_DigitalWrite(sourceParagraph, "LED2", chkLed2.IsChecked == true ? "HIGH" : "LOW");

            return sourceParagraph;
        }

        public override byte[] GetDebugPlayCmd()
        {
            byte[] playBytes = null;
            if (DoValidation())
            {
                System.IO.MemoryStream sm = new System.IO.MemoryStream();
                sm.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);                   //命令开头
                sm.WriteByte(ArduinoProtocol.DBG_PLAY_HEAD_LIGHT);              //debug type
                // Byte layout is command, debug type, version constant, pin A, pin B, packed
                // value; each int is cast to a byte, so only its low 8 bits are sent.
                sm.WriteByte((byte)HEAD_LED_VERSION);
                sm.WriteByte((byte)HL_PINA_NO);
                sm.WriteByte((byte)HL_PINB_NO);
                sm.WriteByte((byte)this.HeadLED_Value);

                playBytes = sm.ToArray();
            }

            // Null when validation fails, so callers must check before sending.
            return playBytes;
        }


        public override Paragraph GetZenveVo_PythonSource()
        {
            // Reuses the C source paragraph and passes it through the base helper for Python
            // output.
            return this.AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
