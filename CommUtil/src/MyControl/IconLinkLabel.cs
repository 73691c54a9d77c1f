/*
 * Pairs an icon button with a localized link label and presents them as one control. Clicking
 * either the icon or the link raises the single LinkClicked event, with the clicked inner control
 * as sender. The text, icon and i18n members are passed straight through to the inner controls.
 */
using CommUtil.I18nControl;
using System;
using System.Drawing;

using System.Windows.Forms;

namespace CommUtil.MyControl
{
    /// <summary>
    /// 功能说明:
    /// 左侧为一个图标，右侧为多行的linklabel
    /// </summary>
    public partial class IconLinkLabel : UserControl, II18nControl
    {
        public IconLinkLabel()
        {
            InitializeComponent();

            imageButton1.Click += new EventHandler(imageButton1_Click);
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
        }

        void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (LinkClicked != null)
            {
                // The link's event args are replaced by plain EventArgs so both sources look the
                // same to handlers; which link part was clicked is not passed on.
                LinkClicked(sender, new EventArgs());
            }
        }

        void imageButton1_Click(object sender, EventArgs e)
        {
            if (LinkClicked != null)
            {
                LinkClicked(sender, e);
            }
        }


        public string LinkText
        {
            get
            {
                return linkLabel1.Text;
            }
            set
            {
                linkLabel1.Text = value;
            }
        }

        public Image ImageOff
        {
            get
            {
                return this.imageButton1.ImageOff;
            }
            set
            {
                // ImageSwitch redraws on this assignment, so the new icon appears at once while
                // the button's status stays false.
                this.imageButton1.ImageOff = value;
            }
        }

        public event EventHandler LinkClicked;



        public string I18nKey
        {
            get
            {
                return this.linkLabel1.I18nKey;
            }
            set
            {
                this.linkLabel1.I18nKey = value;
            }
        }

        public void UpdateI18nText()
        {
            this.linkLabel1.UpdateI18nText();
        }

        public string GetI18nString()
        {
            return this.linkLabel1.GetI18nString();
        }
    }
}
