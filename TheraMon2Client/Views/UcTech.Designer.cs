namespace TheraMon2Client.Views
{
    partial class UcTech
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.lblReaderStatus = new System.Windows.Forms.Label();
            this.lblChip = new System.Windows.Forms.Label();
            this.slideGauge = new cbg.WindowsForms.Gauge.SlideGauge();
            this.panelCommands = new System.Windows.Forms.Panel();
            this.lblRegisterInProgress = new System.Windows.Forms.Label();
            this.lblCommands = new System.Windows.Forms.Label();
            this.lblComment = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnRegister = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnService = new System.Windows.Forms.Button();
            this.btnActivate = new System.Windows.Forms.Button();
            this.panelCommands.SuspendLayout();
            this.SuspendLayout();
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
            this.lblReaderStatus.TabIndex = 17;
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
            this.lblChip.TabIndex = 18;
            this.lblChip.Text = "Kein Chip";
            this.lblChip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
            this.slideGauge.TabIndex = 19;
            this.slideGauge.TabStop = false;
            // 
            // panelCommands
            // 
            this.panelCommands.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panelCommands.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCommands.Controls.Add(this.lblRegisterInProgress);
            this.panelCommands.Controls.Add(this.lblCommands);
            this.panelCommands.Location = new System.Drawing.Point(161, 89);
            this.panelCommands.Name = "panelCommands";
            this.panelCommands.Size = new System.Drawing.Size(442, 85);
            this.panelCommands.TabIndex = 20;
            // 
            // lblRegisterInProgress
            // 
            this.lblRegisterInProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRegisterInProgress.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
            this.lblRegisterInProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRegisterInProgress.Location = new System.Drawing.Point(-1, 60);
            this.lblRegisterInProgress.Name = "lblRegisterInProgress";
            this.lblRegisterInProgress.Size = new System.Drawing.Size(442, 23);
            this.lblRegisterInProgress.TabIndex = 15;
            this.lblRegisterInProgress.Text = "Registrierung in Bearbeitung - Chip Nicht entfernen!";
            this.lblRegisterInProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblRegisterInProgress.Visible = false;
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
            // lblComment
            // 
            this.lblComment.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComment.Location = new System.Drawing.Point(56, 285);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(653, 23);
            this.lblComment.TabIndex = 21;
            this.lblComment.Text = "Daten werden gelesen";
            this.lblComment.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblComment.Visible = false;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.progressBar.Location = new System.Drawing.Point(299, 322);
            this.progressBar.MarqueeAnimationSpeed = 1;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(167, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 22;
            this.progressBar.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblStatus.Location = new System.Drawing.Point(327, 359);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(111, 23);
            this.lblStatus.TabIndex = 23;
            this.lblStatus.Text = "0 / 0";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnRegister
            // 
            this.btnRegister.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRegister.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRegister.Image = global::TheraMon2Client.Properties.Resources.register;
            this.btnRegister.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRegister.Location = new System.Drawing.Point(161, 197);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(140, 78);
            this.btnRegister.TabIndex = 24;
            this.btnRegister.Text = "Registrieren";
            this.btnRegister.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRegister.UseVisualStyleBackColor = true;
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
            this.btnStart.TabIndex = 25;
            this.btnStart.Text = "TEST";
            this.btnStart.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnService
            // 
            this.btnService.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnService.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnService.Image = global::TheraMon2Client.Properties.Resources.service;
            this.btnService.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnService.Location = new System.Drawing.Point(462, 198);
            this.btnService.Name = "btnService";
            this.btnService.Size = new System.Drawing.Size(140, 78);
            this.btnService.TabIndex = 26;
            this.btnService.Text = "Service";
            this.btnService.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnService.UseVisualStyleBackColor = true;
            this.btnService.Click += new System.EventHandler(this.btnService_Click);
            // 
            // btnActivate
            // 
            this.btnActivate.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnActivate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnActivate.Image = global::TheraMon2Client.Properties.Resources.activate;
            this.btnActivate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnActivate.Location = new System.Drawing.Point(307, 198);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(149, 78);
            this.btnActivate.TabIndex = 27;
            this.btnActivate.Text = "Activate";
            this.btnActivate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // UcTech
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.btnService);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.panelCommands);
            this.Controls.Add(this.slideGauge);
            this.Controls.Add(this.lblChip);
            this.Controls.Add(this.lblReaderStatus);
            this.Name = "UcTech";
            this.Size = new System.Drawing.Size(764, 440);
            this.panelCommands.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblReaderStatus;
        private System.Windows.Forms.Label lblChip;
        private cbg.WindowsForms.Gauge.SlideGauge slideGauge;
        private System.Windows.Forms.Panel panelCommands;
        private System.Windows.Forms.Label lblCommands;
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnService;
        private System.Windows.Forms.Label lblRegisterInProgress;
        private System.Windows.Forms.Button btnActivate;
    }
}
