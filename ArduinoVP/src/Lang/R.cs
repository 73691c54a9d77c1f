using System.Windows;

namespace ArduinoVP.Lang
{
    /// <summary>
    /// The program's strings: the string resources that LanguageHelper merged into the
    /// application. A key that no dictionary holds is returned as it is.
    /// </summary>
    public static class R
    {
        public static string getStr(string key)
        {
            string value = Application.Current == null ? null : Application.Current.TryFindResource(key) as string;
            return value ?? key;
        }
    }
}
