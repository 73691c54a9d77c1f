using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace ArduinoVP.Lang
{
    public static class LanguageHelper
    {
        private static ResourceDictionary gStringResource;

        /// <summary>
        /// Switches the thread's culture and merges that culture's string table
        /// (Lang/StringResource.{name}.xaml) into the application; a culture without a table gets
        /// the English one (Lang/StringResource.xaml).
        /// </summary>
        public static void ChangeCulture(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            ResourceDictionary dict;
            try
            {
                dict = new ResourceDictionary { Source = new Uri("pack://application:,,,/Lang/StringResource." + culture.Name + ".xaml") };
            }
            catch (Exception)
            {
                dict = new ResourceDictionary { Source = new Uri("pack://application:,,,/Lang/StringResource.xaml") };
            }

            if (gStringResource != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(gStringResource);
            }
            Application.Current.Resources.MergedDictionaries.Add(dict);
            gStringResource = dict;
        }
    }
}
