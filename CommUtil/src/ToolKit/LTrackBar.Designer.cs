namespace CommUtil.ToolKit
{
    partial class LTrackBar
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mDelayTriggerTimer = new System.Windows.Forms.Timer(this.components);
            this.mTxtInfo = new System.Windows.Forms.Label();
            this.mTxtStart = new System.Windows.Forms.Label();
            this.mTxtEnd = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mDelayTriggerTimer
            // 
            this.mDelayTriggerTimer.Interval = 300;
            this.mDelayTriggerTimer.Tick += new System.EventHandler(this.mDelayTriggerTimer_Tick);
            // 
            // mTxtInfo
            // 
            this.mTxtInfo.AutoSize = true;
            this.mTxtInfo.BackColor = System.Drawing.Color.Transparent;
            this.mTxtInfo.Location = new System.Drawing.Point(0, 0);
            this.mTxtInfo.Name = "mTxtInfo";
            this.mTxtInfo.Size = new System.Drawing.Size(0, 14);
            this.mTxtInfo.TabIndex = 0;
            // 
            // mTxtStart
            // 
            this.mTxtStart.Dock = System.Windows.Forms.DockStyle.Left;
            this.mTxtStart.Location = new System.Drawing.Point(0, 0);
            this.mTxtStart.Name = "mTxtStart";
            this.mTxtStart.Size = new System.Drawing.Size(58, 69);
            this.mTxtStart.TabIndex = 1;
            this.mTxtStart.Text = "Start";
            this.mTxtStart.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.mTxtStart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mTxtStart_MouseDown);
            this.mTxtStart.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mTxtStart_MouseMove);
            this.mTxtStart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mTxtStart_MouseUp);
            // 
            // mTxtEnd
            // 
            this.mTxtEnd.Dock = System.Windows.Forms.DockStyle.Right;
            this.mTxtEnd.Location = new System.Drawing.Point(689, 0);
            this.mTxtEnd.Name = "mTxtEnd";
            this.mTxtEnd.Size = new System.Drawing.Size(58, 69);
            this.mTxtEnd.TabIndex = 2;
            this.mTxtEnd.Text = "End";
            this.mTxtEnd.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.mTxtEnd.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mTxtEnd_MouseDown);
            this.mTxtEnd.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mTxtEnd_MouseMove);
            this.mTxtEnd.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mTxtEnd_MouseUp);
            // 
            // LTrackBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mTxtInfo);
            this.Controls.Add(this.mTxtStart);
            this.Controls.Add(this.mTxtEnd);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "LTrackBar";
            this.Size = new System.Drawing.Size(747, 69);
            this.Tag = "";
            this.Load += new System.EventHandler(this.LTrackBar_Load);
            this.EnabledChanged += new System.EventHandler(this.LTrackBar_EnabledChanged);
            this.SizeChanged += new System.EventHandler(this.LTrackBar_SizeChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LTrackBar_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.LTrackBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LTrackBar_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Timer mDelayTriggerTimer;
        private System.Windows.Forms.Label mTxtInfo;
        private System.Windows.Forms.Label mTxtStart;
        private System.Windows.Forms.Label mTxtEnd;
    }
}
