using CommUtil.I18nControl;

namespace CommUtil.MyControl
{
    /// <summary>
    /// The base of the library's dialogs.
    /// </summary>
    public class MyBaseForm : I18nForm
    {
    }
}
