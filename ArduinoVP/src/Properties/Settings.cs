/*
 * Typed access to the program's configuration through ApplicationSettingsBase. Each property reads
 * its value by name through the base class indexer, and the DefaultSettingValue text is used when
 * no configured value exists. Application-scoped properties have only getters. The user-scoped
 * ones, server host and port, Arduino IDE path and console auto-scroll, also have setters, and
 * Save on the base class persists them. Callers share a single synchronized instance through
 * Default.
 */
using System.Configuration;

namespace ArduinoVP.Properties
{
    /// <summary>
    /// The program's settings; the user-scoped ones are saved by Save().
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for synchronized access from several threads, and every
        /// caller of Default gets this wrapper.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string Language
        {
            get { return (string)this["Language"]; }
        }

        /// <summary>
        /// The default text is an XML-serialized StringCollection holding a single entry,
        /// localhost.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>localhost</string>\r\n</ArrayOfString>")]
        public System.Collections.Specialized.StringCollection ServerList
        {
            get { return (System.Collections.Specialized.StringCollection)this["ServerList"]; }
        }

        /// <summary>
        /// User-scoped, so a value set here can be saved per user and replaces the default on later
        /// reads.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string ServerHost
        {
            get { return (string)this["ServerHost"]; }
            set { this["ServerHost"] = value; }
        }

        /// <summary>
        /// The settings base converts the stored text, such as "80", to the declared int type, so
        /// the unboxing cast matches.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("80")]
        public int ServerPort
        {
            get { return (int)this["ServerPort"]; }
            set { this["ServerPort"] = value; }
        }

        /// <summary>
        /// A fixed install path as default; being user-scoped, it can be changed and saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("C:\\Program Files (x86)\\Arduino")]
        public string ArduinoIDEPath
        {
            get { return (string)this["ArduinoIDEPath"]; }
            set { this["ArduinoIDEPath"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string BTProgrammerPort
        {
            get { return (string)this["BTProgrammerPort"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("#include <Arduino.h>")]
        public string UserCodeHeader
        {
            get { return (string)this["UserCodeHeader"]; }
        }

        /// <summary>
        /// The escaped line breaks in the attribute become real line breaks in the returned value.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("void setup() {\r\n}\r\n")]
        public string InitCode
        {
            get { return (string)this["InitCode"]; }
        }

        /// <summary>
        /// Booleans are stored as the text "True" or "False" and read back as bool.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool HideHardwareDataArea
        {
            get { return (bool)this["HideHardwareDataArea"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsDigitalRW
        {
            get { return (bool)this["IsDigitalRW"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool NodeTitleBackground
        {
            get { return (bool)this["NodeTitleBackground"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsConsoleAutoScroll
        {
            get { return (bool)this["IsConsoleAutoScroll"]; }
            set { this["IsConsoleAutoScroll"] = value; }
        }

        /// <summary>
        /// Read as double, so the default text 4000 becomes 4000.0; the height below works the same
        /// way.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("4000")]
        public double ContentWidth
        {
            get { return (double)this["ContentWidth"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("3000")]
        public double ContentHeight
        {
            get { return (double)this["ContentHeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("3")]
        public int VarFixDigital
        {
            get { return (int)this["VarFixDigital"]; }
        }

        /// <summary>
        /// Pin numbers are plain integers; nothing here checks their range or that they differ from
        /// one another.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("22")]
        public int PinBuzzer
        {
            get { return (int)this["PinBuzzer"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("23")]
        public int PinTone
        {
            get { return (int)this["PinTone"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("24")]
        public int PinFan
        {
            get { return (int)this["PinFan"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("25")]
        public int PinHeadLight1
        {
            get { return (int)this["PinHeadLight1"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("26")]
        public int PinHeadLight2
        {
            get { return (int)this["PinHeadLight2"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("9")]
        public int PinWaterPump
        {
            get { return (int)this["PinWaterPump"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("27")]
        public int PinPlantLight
        {
            get { return (int)this["PinPlantLight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("6")]
        public int PinColorLed
        {
            get { return (int)this["PinColorLed"]; }
        }
    }
}
