/*
 * Chooses one culture during application startup from the saved Language setting and passes it to
 * LanguageHelper.ChangeCulture; a name that CultureInfo.GetCultureInfo rejects is caught as
 * CultureNotFoundException rather than stopping startup.
 */
using System.Windows;
using System.Threading;
using System.Globalization;
using ArduinoVP.Properties;
using ArduinoVP.Lang;
using CommUtil;

namespace ArduinoVP
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Base startup runs before the culture is chosen, so every path ends with exactly one
            // ChangeCulture call.
            base.OnStartup(e);

            // 言語設定

            // 言語が指定されているとき
            //  未設定は""
            if (!StringUtil.IsStrNull(Settings.Default.Language))
            {
                // 言語指定として正しいかチェック
                try
                {
                    // 言語を変更する
                    LanguageHelper.ChangeCulture(CultureInfo.GetCultureInfo(Settings.Default.Language));
                }
                // 間違っていたら
                catch (CultureNotFoundException)
                {
                    // 言語を変更する（現在のUI言語でFall Back）
                    LanguageHelper.ChangeCulture(Thread.CurrentThread.CurrentUICulture);
                }
            }
            else
            {
                // An unset (empty) setting goes straight to en-US, whereas an unknown name like
                // "xx-YY" keeps the current UI culture.
                LanguageHelper.ChangeCulture(CultureInfo.GetCultureInfo("en-US"));
            }
        }
    }
}
