/*
 * A WinForms label whose text comes from the shared string table under I18nKey. Assigning the key
 * updates Text immediately, while a key that StringUtil.IsStrNull rejects keeps whatever Text
 * already holds.
 */
using System.Windows.Forms;

namespace CommUtil.I18nControl
{
    public class I18nLabel : Label, II18nControl
    {
        private string mI18nKey;

        public string I18nKey
        {
            get { return mI18nKey; }
            set
            {
                mI18nKey = value;
                UpdateI18nText();
            }
        }

        public void UpdateI18nText()
        {
            if (!StringUtil.IsStrNull(mI18nKey))
            {
                Text = GetI18nString();
            }
        }

        public string GetI18nString()
        {
            // Shares the single table owned by I18nForm rather than loading one.
            return I18nForm.gI18nUtil.GetString(mI18nKey);
        }

        // the designer sets Text after I18nKey; the string wins once the control is created
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            UpdateI18nText();
        }
    }
}
