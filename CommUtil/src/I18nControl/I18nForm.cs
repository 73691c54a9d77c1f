using System;
using System.Windows.Forms;

namespace CommUtil.I18nControl
{
    /// <summary>
    /// A form whose title is the string of its I18nKey; its I18n controls show theirs when they
    /// are created.
    /// </summary>
    public class I18nForm : Form, II18nControl
    {
        public static I18nUtil gI18nUtil = I18nUtil.GetInstance();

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
            return gI18nUtil.GetString(mI18nKey);
        }

        protected override void OnLoad(EventArgs e)
        {
            UpdateI18nText();
            base.OnLoad(e);
        }
    }
}
