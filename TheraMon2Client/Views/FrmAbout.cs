using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    public class FrmAbout : Form
    {
        #region Fields

        private IContainer components;
        private Panel panelButtons;
        private Button btnClose;
        private PictureBox imgLogo;
        private Label lblTitle;
        private Label lblVersion;
        private Label lblVersionVal;
        private LinkLabel lblCb;
        private Label lblCopyRight;

        #endregion

        #region Constructor

        public FrmAbout()
        {
            // InitializeComponent has to come first because TranslateView writes into the controls
            // it creates; every placeholder text set by the designer is overwritten here.
            InitializeComponent();
            TranslateView();
        }

        #endregion

        #region Methods

        private void TranslateView()
        {
            Text = Resources.FrmAbout_DialogTitle;
            lblTitle.Text = Resources.FrmAbout_Title;
            lblVersion.Text = Resources.FrmAbout_Version;
            // The version shown is read from the running assembly, not from the designer's
            // placeholder.
            lblVersionVal.Text = Application.ProductVersion;
            lblCb.Text = Resources.Created;
            // The year comes from the system clock each time the dialog opens.
            lblCopyRight.Text = @"© " + DateTime.Now.Year + " Example Devices GmbH";

            // A LinkLabel starts with one link spanning its whole text, so that link is removed
            // before the partial link is added.
            lblCb.Links.Clear();
            // The link covers the last 13 characters of the localized text, so every translation
            // of Resources.Created must end with the same 13-character link name.
            lblCb.Links.Add(lblCb.Text.Length - 13, 13, @"http://www.samplestudio.example");
        }

        private void lblCb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData is the string set in TranslateView, and Process.Start opens it with the
            // shell's default handler.
            Process.Start((string) e.Link.LinkData);
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panelButtons = new Panel();
            lblCb = new LinkLabel();
            btnClose = new Button();
            imgLogo = new PictureBox();
            lblTitle = new Label();
            lblVersion = new Label();
            lblVersionVal = new Label();
            lblCopyRight = new Label();
            panelButtons.SuspendLayout();
            ((ISupportInitialize)imgLogo).BeginInit();
            SuspendLayout();
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(lblCb);
            panelButtons.Controls.Add(btnClose);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new Point(0, 222);
            panelButtons.Name = "panelButtons";
            panelButtons.Padding = new Padding(5);
            panelButtons.Size = new Size(491, 36);
            panelButtons.TabIndex = 0;
            // 
            // lblCb
            // 
            lblCb.AutoSize = true;
            lblCb.Dock = DockStyle.Left;
            lblCb.Location = new Point(5, 5);
            lblCb.Name = "lblCb";
            lblCb.Padding = new Padding(0, 5, 0, 0);
            lblCb.Size = new Size(72, 18);
            lblCb.TabIndex = 14;
            lblCb.TabStop = true;
            lblCb.Text = "Sample Studio";
            lblCb.LinkClicked += lblCb_LinkClicked;
            // 
            // btnClose
            // 
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Dock = DockStyle.Right;
            btnClose.Location = new Point(411, 5);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 26);
            btnClose.TabIndex = 0;
            btnClose.Text = "Schließen";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // imgLogo
            // 
            imgLogo.Dock = DockStyle.Top;
            imgLogo.Image = Resources.theramon_logo;
            imgLogo.Location = new Point(0, 0);
            imgLogo.Name = "imgLogo";
            imgLogo.Size = new Size(491, 76);
            imgLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            imgLogo.TabIndex = 8;
            imgLogo.TabStop = false;
            // 
            // lblTitle
            // 
            lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblTitle.Font = new Font("Microsoft Sans Serif", 10.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(12, 79);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(467, 33);
            lblTitle.TabIndex = 9;
            lblTitle.Text = "TheraMon Auslesesoftware";
            lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblVersion
            // 
            lblVersion.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblVersion.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblVersion.Location = new Point(12, 112);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(467, 38);
            lblVersion.TabIndex = 10;
            lblVersion.Text = "Version";
            lblVersion.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblVersionVal
            // 
            lblVersionVal.Location = new Point(12, 150);
            lblVersionVal.Name = "lblVersionVal";
            lblVersionVal.Size = new Size(467, 30);
            lblVersionVal.TabIndex = 11;
            lblVersionVal.Text = "1.0.0.0";
            lblVersionVal.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCopyRight
            // 
            lblCopyRight.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblCopyRight.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblCopyRight.Location = new Point(0, 196);
            lblCopyRight.Name = "lblCopyRight";
            lblCopyRight.Size = new Size(491, 23);
            lblCopyRight.TabIndex = 12;
            lblCopyRight.Text = "© 2012 Example Trading Agency";
            lblCopyRight.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // FrmAbout
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(491, 258);
            ControlBox = false;
            Controls.Add(lblCopyRight);
            Controls.Add(lblVersionVal);
            Controls.Add(lblVersion);
            Controls.Add(lblTitle);
            Controls.Add(imgLogo);
            Controls.Add(panelButtons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FrmAbout";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About";
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ((ISupportInitialize)imgLogo).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
