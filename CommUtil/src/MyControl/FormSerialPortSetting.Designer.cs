namespace CommUtil.MyControl
{
    partial class FormSerialPortSetting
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
            this.i18nLabel1 = new CommUtil.I18nControl.I18nLabel();
            this.cmbPort = new System.Windows.Forms.ComboBox();
            this.i18nLabel2 = new CommUtil.I18nControl.I18nLabel();
            this.cmbSpeed = new System.Windows.Forms.ComboBox();
            this.mBtnOK = new CommUtil.I18nControl.I18nButton();
            this.mBtnExit = new CommUtil.I18nControl.I18nButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // i18nLabel1
            // 
            this.i18nLabel1.I18nKey = "SERIAL_PORT";
            this.i18nLabel1.Location = new System.Drawing.Point(12, 38);
            this.i18nLabel1.Name = "i18nLabel1";
            this.i18nLabel1.Size = new System.Drawing.Size(171, 23);
            this.i18nLabel1.TabIndex = 0;
            this.i18nLabel1.Text = "SERIAL_PORT";
            // 
            // cmbPort
            // 
            this.cmbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPort.FormattingEnabled = true;
            this.cmbPort.Location = new System.Drawing.Point(189, 35);
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new System.Drawing.Size(159, 31);
            this.cmbPort.TabIndex = 1;
            // 
            // i18nLabel2
            // 
            this.i18nLabel2.I18nKey = "SERIAL_SPEED";
            this.i18nLabel2.Location = new System.Drawing.Point(12, 87);
            this.i18nLabel2.Name = "i18nLabel2";
            this.i18nLabel2.Size = new System.Drawing.Size(171, 23);
            this.i18nLabel2.TabIndex = 2;
            this.i18nLabel2.Text = "SERIAL_SPEED";
            // 
            // cmbSpeed
            // 
            this.cmbSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSpeed.FormattingEnabled = true;
            this.cmbSpeed.Items.AddRange(new object[] {
            "19200",
            "115200",
            "125000"});
            this.cmbSpeed.Location = new System.Drawing.Point(189, 84);
            this.cmbSpeed.Name = "cmbSpeed";
            this.cmbSpeed.Size = new System.Drawing.Size(159, 31);
            this.cmbSpeed.TabIndex = 3;
            // 
            // mBtnOK
            // 
            this.mBtnOK.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.mBtnOK.I18nKey = "CB_OK";
            this.mBtnOK.Location = new System.Drawing.Point(156, 1);
            this.mBtnOK.Margin = new System.Windows.Forms.Padding(1);
            this.mBtnOK.Name = "mBtnOK";
            this.mBtnOK.Size = new System.Drawing.Size(99, 33);
            this.mBtnOK.TabIndex = 0;
            this.mBtnOK.Text = "CB_OK";
            this.mBtnOK.UseVisualStyleBackColor = true;
            this.mBtnOK.Click += new System.EventHandler(this.mBtnOK_Click);
            // 
            // mBtnExit
            // 
            this.mBtnExit.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.mBtnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mBtnExit.I18nKey = "CB_EXIT";
            this.mBtnExit.Location = new System.Drawing.Point(267, 1);
            this.mBtnExit.Margin = new System.Windows.Forms.Padding(1);
            this.mBtnExit.Name = "mBtnExit";
            this.mBtnExit.Size = new System.Drawing.Size(99, 33);
            this.mBtnExit.TabIndex = 1;
            this.mBtnExit.Text = "CB_EXIT";
            this.mBtnExit.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.mBtnExit);
            this.panel1.Controls.Add(this.mBtnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 152);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(376, 43);
            this.panel1.TabIndex = 4;
            // 
            // FormSerialPortSetting
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(376, 195);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.cmbSpeed);
            this.Controls.Add(this.cmbPort);
            this.Controls.Add(this.i18nLabel2);
            this.Controls.Add(this.i18nLabel1);
            this.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.I18nKey = "CONNECT_SET_NK";
            this.Name = "FormSerialPortSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CONNECT_SET_NK v1.1";
            this.Load += new System.EventHandler(this.FormConnectSetting_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private CommUtil.I18nControl.I18nLabel i18nLabel1;
        private System.Windows.Forms.ComboBox cmbPort;
        private CommUtil.I18nControl.I18nLabel i18nLabel2;
        private System.Windows.Forms.ComboBox cmbSpeed;
        private CommUtil.I18nControl.I18nButton mBtnOK;
        private CommUtil.I18nControl.I18nButton mBtnExit;
        private System.Windows.Forms.Panel panel1;
    }
}
