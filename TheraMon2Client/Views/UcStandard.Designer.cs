namespace TheraMon2Client.Views
{
    partial class UcStandard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.slideGauge = new cbg.WindowsForms.Gauge.SlideGauge();
            this.lblStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblComment = new System.Windows.Forms.Label();
            this.btnRegister = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.lblCommands = new System.Windows.Forms.Label();
            this.panelCommands = new System.Windows.Forms.Panel();
            this.lblReaderStatus = new System.Windows.Forms.Label();
            this.lblChip = new System.Windows.Forms.Label();
            this.panelCommands.SuspendLayout();
            this.SuspendLayout();
            // 
            // slideGauge
            // 
            this.slideGauge.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.slideGauge.BackColor = System.Drawing.Color.White;
            this.slideGauge.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.slideGauge.ForeColor = System.Drawing.Color.Gray;
            this.slideGauge.Location = new System.Drawing.Point(161, 33);
            this.slideGauge.Name = "slideGauge";
            this.slideGauge.NeedleColor = System.Drawing.Color.Black;
            this.slideGauge.Size = new System.Drawing.Size(442, 41);
            this.slideGauge.SmallTickCount = 5;
            this.slideGauge.TabIndex = 4;
            this.slideGauge.TabStop = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblStatus.Location = new System.Drawing.Point(327, 359);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(111, 23);
            this.lblStatus.TabIndex = 10;
            this.lblStatus.Text = "0 / 0";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.progressBar.Location = new System.Drawing.Point(299, 322);
            this.progressBar.MarqueeAnimationSpeed = 1;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(167, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 9;
            this.progressBar.Visible = false;
            // 
            // lblComment
            // 
            this.lblComment.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComment.Location = new System.Drawing.Point(56, 285);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(653, 23);
            this.lblComment.TabIndex = 11;
            this.lblComment.Text = "Daten werden gelesen";
            this.lblComment.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblComment.Visible = false;
            // 
            // btnRegister
            // 
            this.btnRegister.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRegister.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRegister.Image = global::TheraMon2Client.Properties.Resources.register;
            this.btnRegister.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRegister.Location = new System.Drawing.Point(312, 197);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(140, 78);
            this.btnRegister.TabIndex = 12;
            this.btnRegister.Text = "Registrieren";
            this.btnRegister.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Visible = false;
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // btnStart
            // 
            this.btnStart.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStart.Image = global::TheraMon2Client.Properties.Resources.start;
            this.btnStart.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStart.Location = new System.Drawing.Point(328, 198);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(108, 78);
            this.btnStart.TabIndex = 13;
            this.btnStart.Text = "START";
            this.btnStart.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // lblCommands
            // 
            this.lblCommands.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCommands.Location = new System.Drawing.Point(0, 0);
            this.lblCommands.Name = "lblCommands";
            this.lblCommands.Size = new System.Drawing.Size(440, 83);
            this.lblCommands.TabIndex = 14;
            this.lblCommands.Text = "Anweisungen";
            this.lblCommands.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelCommands
            // 
            this.panelCommands.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panelCommands.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCommands.Controls.Add(this.lblCommands);
            this.panelCommands.Location = new System.Drawing.Point(161, 89);
            this.panelCommands.Name = "panelCommands";
            this.panelCommands.Size = new System.Drawing.Size(442, 85);
            this.panelCommands.TabIndex = 15;
            // 
            // lblReaderStatus
            // 
            this.lblReaderStatus.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblReaderStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReaderStatus.Image = global::TheraMon2Client.Properties.Resources.reader_disconnected;
            this.lblReaderStatus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblReaderStatus.Location = new System.Drawing.Point(162, 4);
            this.lblReaderStatus.Name = "lblReaderStatus";
            this.lblReaderStatus.Size = new System.Drawing.Size(193, 26);
            this.lblReaderStatus.TabIndex = 16;
            this.lblReaderStatus.Text = "Reader not connected";
            this.lblReaderStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblChip
            // 
            this.lblChip.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblChip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblChip.Image = global::TheraMon2Client.Properties.Resources.chip;
            this.lblChip.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblChip.Location = new System.Drawing.Point(410, 4);
            this.lblChip.Name = "lblChip";
            this.lblChip.Size = new System.Drawing.Size(193, 26);
            this.lblChip.TabIndex = 17;
            this.lblChip.Text = "Kein Chip";
            this.lblChip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UcStandard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.lblChip);
            this.Controls.Add(this.lblReaderStatus);
            this.Controls.Add(this.panelCommands);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.slideGauge);
            this.Name = "UcStandard";
            this.Size = new System.Drawing.Size(764, 440);
            this.panelCommands.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private cbg.WindowsForms.Gauge.SlideGauge slideGauge;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Label lblCommands;
        private System.Windows.Forms.Panel panelCommands;
        private System.Windows.Forms.Label lblReaderStatus;
        private System.Windows.Forms.Label lblChip;
    }
}
