namespace CommUtil.I18nControl
{
    /// <summary>
    /// A control whose text is the string of its I18nKey in the library's string table.
    /// </summary>
    public interface II18nControl
    {
        string I18nKey { get; set; }

        void UpdateI18nText();

        string GetI18nString();
    }
}
