namespace CommUtil.ToolKit
{
    partial class LRangeBar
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
            this.mTxtInfoMax = new System.Windows.Forms.Label();
            this.mTxtStart = new System.Windows.Forms.Label();
            this.mTxtEnd = new System.Windows.Forms.Label();
            this.mTxtInfoMin = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mDelayTriggerTimer
            // 
            this.mDelayTriggerTimer.Interval = 300;
            this.mDelayTriggerTimer.Tick += new System.EventHandler(this.mDelayTriggerTimer_Tick);
            // 
            // mTxtInfoMax
            // 
            this.mTxtInfoMax.AutoSize = true;
            this.mTxtInfoMax.BackColor = System.Drawing.Color.Transparent;
            this.mTxtInfoMax.Location = new System.Drawing.Point(0, 0);
            this.mTxtInfoMax.Name = "mTxtInfoMax";
            this.mTxtInfoMax.Size = new System.Drawing.Size(0, 14);
            this.mTxtInfoMax.TabIndex = 0;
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
            // mTxtInfoMin
            // 
            this.mTxtInfoMin.AutoSize = true;
            this.mTxtInfoMin.BackColor = System.Drawing.Color.Transparent;
            this.mTxtInfoMin.Location = new System.Drawing.Point(0, 0);
            this.mTxtInfoMin.Name = "mTxtInfoMin";
            this.mTxtInfoMin.Size = new System.Drawing.Size(0, 14);
            this.mTxtInfoMin.TabIndex = 3;
            // 
            // LRangeBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mTxtInfoMin);
            this.Controls.Add(this.mTxtInfoMax);
            this.Controls.Add(this.mTxtStart);
            this.Controls.Add(this.mTxtEnd);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "LRangeBar";
            this.Size = new System.Drawing.Size(747, 69);
            this.Tag = "";
            this.Load += new System.EventHandler(this.LRangeBar_Load);
            this.EnabledChanged += new System.EventHandler(this.LRangeBar_EnabledChanged);
            this.SizeChanged += new System.EventHandler(this.LRangeBar_SizeChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LRangeBar_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.LRangeBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LRangeBar_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Timer mDelayTriggerTimer;
        private System.Windows.Forms.Label mTxtInfoMax;
        private System.Windows.Forms.Label mTxtStart;
        private System.Windows.Forms.Label mTxtEnd;
        private System.Windows.Forms.Label mTxtInfoMin;
    }
}
