using System;
using System.IO;

namespace CommUtil
{
    /// <summary>
    /// The library's string table: a ConfigUtil loaded from the key=value file CommUtil.i18n.txt
    /// beside the program. A key that the table lacks is returned as it is.
    /// </summary>
    public class I18nUtil : ConfigUtil
    {
        public const string I18N_FILE = "CommUtil.i18n.txt";

        private static I18nUtil gInstance;

        public static I18nUtil GetInstance()
        {
            if (gInstance == null)
            {
                gInstance = new I18nUtil();
                gInstance.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, I18N_FILE), null);
            }
            return gInstance;
        }
    }
}
