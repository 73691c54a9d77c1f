namespace CommUtil.MyControl
{
    partial class IconLinkLabel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.linkLabel1 = new CommUtil.I18nControl.I18nLinkLabel();
            this.imageButton1 = new CommUtil.MyControl.ImageButton();
            ((System.ComponentModel.ISupportInitialize)(this.imageButton1)).BeginInit();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.linkLabel1.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabel1.Location = new System.Drawing.Point(32, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(68, 32);
            this.linkLabel1.TabIndex = 1;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "linkLabel1";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // imageButton1
            // 
            this.imageButton1.Dock = System.Windows.Forms.DockStyle.Left;
            this.imageButton1.DrawImageMode = CommUtil.MyControl.DrawImageModes.Image;
            this.imageButton1.EnabledImage = true;
            this.imageButton1.ImageDisable = null;
            this.imageButton1.ImageOff = null;
            this.imageButton1.ImageOn = null;
            this.imageButton1.ImageOver = null;
            this.imageButton1.IsAutoOff = false;
            this.imageButton1.IsDisableButtonOp = false;
            this.imageButton1.IsRecover = false;
            this.imageButton1.Location = new System.Drawing.Point(0, 0);
            this.imageButton1.Margin = new System.Windows.Forms.Padding(0);
            this.imageButton1.Name = "imageButton1";
            this.imageButton1.Size = new System.Drawing.Size(32, 32);
            this.imageButton1.Status = false;
            this.imageButton1.TabIndex = 0;
            this.imageButton1.TabStop = false;
            // 
            // IconLinkLabel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.imageButton1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "IconLinkLabel";
            this.Size = new System.Drawing.Size(100, 32);
            ((System.ComponentModel.ISupportInitialize)(this.imageButton1)).EndInit();
            this.ResumeLayout(false);
        }

        private ImageButton imageButton1;
        private CommUtil.I18nControl.I18nLinkLabel linkLabel1;
    }
}
