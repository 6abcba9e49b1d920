namespace JalreNia
{
    partial class AutoUpdated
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
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnExit = new System.Windows.Forms.Button();
            this.BtbColdUpdated = new System.Windows.Forms.Button();
            this.btnAdvanced = new System.Windows.Forms.Button();
            this.Confirm = new System.Windows.Forms.Button();
            this.btnWarmUpdated = new System.Windows.Forms.Button();
            this.tmrscan = new System.Windows.Forms.Timer(this.components);
            this.lblinfo = new System.Windows.Forms.Label();
            this.notifyAutoUpdate = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkStartGaldevioUpdated = new System.Windows.Forms.CheckBox();
            this.checkStartAutoSendMail = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkStartS3M = new System.Windows.Forms.CheckBox();
            this.txtExit = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.LastCheckUpdate = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TimerWaitListenerPort = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 100;
            this.toolTip1.AutoPopDelay = 20000;
            this.toolTip1.InitialDelay = 100;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 20;
            this.toolTip1.ToolTipTitle = "Tip:";
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.White;
            this.btnExit.Location = new System.Drawing.Point(326, 548);
            this.btnExit.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(48, 28);
            this.btnExit.TabIndex = 21;
            this.btnExit.Text = "Exit";
            this.toolTip1.SetToolTip(this.btnExit, "Thoát chương trình");
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // BtbColdUpdated
            // 
            this.BtbColdUpdated.BackColor = System.Drawing.Color.White;
            this.BtbColdUpdated.Location = new System.Drawing.Point(62, 323);
            this.BtbColdUpdated.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtbColdUpdated.Name = "BtbColdUpdated";
            this.BtbColdUpdated.Size = new System.Drawing.Size(144, 28);
            this.BtbColdUpdated.TabIndex = 18;
            this.BtbColdUpdated.Text = "Cập nhật thủ công";
            this.toolTip1.SetToolTip(this.BtbColdUpdated, "Cập nhật Galdevio bằng tay");
            this.BtbColdUpdated.UseVisualStyleBackColor = false;
            this.BtbColdUpdated.Click += new System.EventHandler(this.BtbColdUpdated_Click);
            // 
            // btnAdvanced
            // 
            this.btnAdvanced.BackColor = System.Drawing.Color.White;
            this.btnAdvanced.Location = new System.Drawing.Point(391, 551);
            this.btnAdvanced.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnAdvanced.Name = "btnAdvanced";
            this.btnAdvanced.Size = new System.Drawing.Size(86, 27);
            this.btnAdvanced.TabIndex = 25;
            this.btnAdvanced.Text = "Advanced";
            this.toolTip1.SetToolTip(this.btnAdvanced, "Cài đặt Start up");
            this.btnAdvanced.UseVisualStyleBackColor = false;
            this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
            // 
            // Confirm
            // 
            this.Confirm.BackColor = System.Drawing.Color.White;
            this.Confirm.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Confirm.Location = new System.Drawing.Point(290, 22);
            this.Confirm.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Confirm.Name = "Confirm";
            this.Confirm.Size = new System.Drawing.Size(87, 31);
            this.Confirm.TabIndex = 24;
            this.Confirm.Text = "Confirm";
            this.toolTip1.SetToolTip(this.Confirm, "Xác nhận start up");
            this.Confirm.UseVisualStyleBackColor = false;
            this.Confirm.Click += new System.EventHandler(this.Confirm_Click);
            // 
            // btnWarmUpdated
            // 
            this.btnWarmUpdated.Enabled = false;
            this.btnWarmUpdated.Location = new System.Drawing.Point(489, 323);
            this.btnWarmUpdated.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnWarmUpdated.Name = "btnWarmUpdated";
            this.btnWarmUpdated.Size = new System.Drawing.Size(140, 28);
            this.btnWarmUpdated.TabIndex = 19;
            this.btnWarmUpdated.Text = "Cập nhật tự động";
            this.toolTip1.SetToolTip(this.btnWarmUpdated, "Cập nhật Galdevio tự động");
            this.btnWarmUpdated.Click += new System.EventHandler(this.btnWarmUpdated_Click);
            // 
            // tmrscan
            // 
            this.tmrscan.Tick += new System.EventHandler(this.tmrscan_Tick);
            // 
            // lblinfo
            // 
            this.lblinfo.AllowDrop = true;
            this.lblinfo.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblinfo.ForeColor = System.Drawing.Color.White;
            this.lblinfo.Location = new System.Drawing.Point(12, 7);
            this.lblinfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblinfo.Name = "lblinfo";
            this.lblinfo.Size = new System.Drawing.Size(668, 295);
            this.lblinfo.TabIndex = 20;
            this.lblinfo.Text = "Cập nhật Galdevio tự động";
            // 
            // notifyAutoUpdate
            // 
            this.notifyAutoUpdate.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyAutoUpdate.BalloonTipText = "Phần mềm AutoUpdate";
            this.notifyAutoUpdate.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyAutoUpdate.Text = "Auto Update";
            this.notifyAutoUpdate.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(115, 52);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(114, 24);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(114, 24);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // checkStartGaldevioUpdated
            // 
            this.checkStartGaldevioUpdated.AutoSize = true;
            this.checkStartGaldevioUpdated.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.checkStartGaldevioUpdated.Location = new System.Drawing.Point(8, 22);
            this.checkStartGaldevioUpdated.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkStartGaldevioUpdated.Name = "checkStartGaldevioUpdated";
            this.checkStartGaldevioUpdated.Size = new System.Drawing.Size(254, 21);
            this.checkStartGaldevioUpdated.TabIndex = 22;
            this.checkStartGaldevioUpdated.Text = "Start  GaldevioUpdated  with Windows";
            this.checkStartGaldevioUpdated.UseVisualStyleBackColor = true;
            // 
            // checkStartAutoSendMail
            // 
            this.checkStartAutoSendMail.AutoSize = true;
            this.checkStartAutoSendMail.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.checkStartAutoSendMail.Location = new System.Drawing.Point(8, 46);
            this.checkStartAutoSendMail.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkStartAutoSendMail.Name = "checkStartAutoSendMail";
            this.checkStartAutoSendMail.Size = new System.Drawing.Size(255, 21);
            this.checkStartAutoSendMail.TabIndex = 23;
            this.checkStartAutoSendMail.Text = "Start  AutoSendMail  with Windows";
            this.checkStartAutoSendMail.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkStartS3M);
            this.groupBox1.Controls.Add(this.Confirm);
            this.groupBox1.Controls.Add(this.checkStartGaldevioUpdated);
            this.groupBox1.Controls.Add(this.checkStartAutoSendMail);
            this.groupBox1.Font = new System.Drawing.Font("Arial", 9F);
            this.groupBox1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.groupBox1.Location = new System.Drawing.Point(15, 450);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(383, 97);
            this.groupBox1.TabIndex = 26;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advanced options";
            // 
            // checkStartS3M
            // 
            this.checkStartS3M.AutoSize = true;
            this.checkStartS3M.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.checkStartS3M.Location = new System.Drawing.Point(8, 68);
            this.checkStartS3M.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkStartS3M.Name = "checkStartS3M";
            this.checkStartS3M.Size = new System.Drawing.Size(197, 21);
            this.checkStartS3M.TabIndex = 25;
            this.checkStartS3M.Text = "Start  S3M  with Windows";
            this.checkStartS3M.UseVisualStyleBackColor = true;
            this.checkStartS3M.Visible = false;
            // 
            // txtExit
            // 
            this.txtExit.Location = new System.Drawing.Point(213, 551);
            this.txtExit.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtExit.Name = "txtExit";
            this.txtExit.Size = new System.Drawing.Size(89, 22);
            this.txtExit.TabIndex = 27;
            this.txtExit.UseSystemPasswordChar = true;
            this.txtExit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtExit_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.label1.Location = new System.Drawing.Point(12, 554);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(177, 16);
            this.label1.TabIndex = 28;
            this.label1.Text = "Nhap Password de thoat";
            // 
            // LastCheckUpdate
            // 
            this.LastCheckUpdate.AutoSize = true;
            this.LastCheckUpdate.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LastCheckUpdate.ForeColor = System.Drawing.Color.White;
            this.LastCheckUpdate.Location = new System.Drawing.Point(245, 302);
            this.LastCheckUpdate.Name = "LastCheckUpdate";
            this.LastCheckUpdate.Size = new System.Drawing.Size(120, 18);
            this.LastCheckUpdate.TabIndex = 29;
            this.LastCheckUpdate.Text = "01/01/2023 00:00";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(4, 302);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(219, 18);
            this.label2.TabIndex = 30;
            this.label2.Text = "Kiểm tra cập nhật lần cuối lúc:";
            // 
            // TimerWaitListenerPort
            // 
            this.TimerWaitListenerPort.Interval = 1000;
            this.TimerWaitListenerPort.Tick += new System.EventHandler(this.TimerWaitListenerPort_Tick);
            // 
            // AutoUpdated
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(53)))), ((int)(((byte)(87)))), ((int)(((byte)(124)))));
            this.ClientSize = new System.Drawing.Size(692, 355);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.LastCheckUpdate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtExit);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnAdvanced);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.lblinfo);
            this.Controls.Add(this.BtbColdUpdated);
            this.Controls.Add(this.btnWarmUpdated);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1709, 873);
            this.Name = "AutoUpdated";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Galdevio AutoUpdated";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutoUpdated_FormClosing);
            this.Load += new System.EventHandler(this.AutoUpdated_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Timer tmrscan;
        private System.Windows.Forms.Button btnWarmUpdated;
        private System.Windows.Forms.Button BtbColdUpdated;
        private System.Windows.Forms.Label lblinfo;
        private System.Windows.Forms.NotifyIcon notifyAutoUpdate;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkStartGaldevioUpdated;
        private System.Windows.Forms.CheckBox checkStartAutoSendMail;
        private System.Windows.Forms.Button btnAdvanced;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button Confirm;
        private System.Windows.Forms.TextBox txtExit;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkStartS3M;
        private System.Windows.Forms.Label LastCheckUpdate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Timer TimerWaitListenerPort;
    }
}
