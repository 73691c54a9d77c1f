using System.Configuration;

namespace CommUtil.Properties
{
    /// <summary>
    /// The library's own settings: the last serial port opened, the port and speed chosen in
    /// FormSerialPortSetting (0 = auto-detect) and the extension separator of DirectoryTool.
    /// </summary>
    public sealed class UtilSettings : ApplicationSettingsBase
    {
        private static UtilSettings defaultInstance = (UtilSettings)Synchronized(new UtilSettings());

        public static UtilSettings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastComPort
        {
            get { return (string)this["LastComPort"]; }
            set { this["LastComPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Port
        {
            get { return (int)this["Port"]; }
            set { this["Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Speed
        {
            get { return (int)this["Speed"]; }
            set { this["Speed"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(".")]
        public char Dot
        {
            get { return (char)this["Dot"]; }
        }
    }
}
