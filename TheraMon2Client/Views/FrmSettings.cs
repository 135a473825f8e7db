/*
 * Lets the user pick one of two reader poll intervals. The radio buttons are preset from the
 * stored ReaderInterval setting, and the caller reads SpeedValue after OK. The form itself writes
 * nothing back to Settings.
 */
using System.Drawing;
using System.Windows.Forms;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    /// <summary>
    /// Reader speed: fast polls the reader every 50 ms, stable every 200 ms for slow links.
    /// </summary>
    public class FrmSettings : Form
    {
        #region Fields

        private const int FastInterval = 50;
        private const int StableInterval = 200;

        private Label lblSpeed;
        private RadioButton rbFast;
        private RadioButton rbStable;
        private Panel panelButtons;
        private Button btnSave;
        private Button btnCancel;

        #endregion

        #region Constructor

        public FrmSettings()
        {
            InitializeComponent();
            TranslateView();

            // Any stored value of 50 or less selects fast; anything above it selects stable. For
            // example, 100 selects stable.
            rbFast.Checked = Settings.Default.ReaderInterval <= FastInterval;
            rbStable.Checked = !rbFast.Checked;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The interval in ms for IDataTerminalService.SetIntervall.
        /// </summary>
        public int SpeedValue
        {
            // Gives only one of the two constants, never the stored value: a stored 100 shows
            // stable and gives 200 on save.
            get { return rbFast.Checked ? FastInterval : StableInterval; }
        }

        private void TranslateView()
        {
            Text = Resources.FrmSettings_DialogTitle;
            lblSpeed.Text = Resources.FrmSettings_Speed;
            rbFast.Text = Resources.FrmSettings_Speed_Fast;
            rbStable.Text = Resources.FrmSettings_Speed_Stable;
            btnSave.Text = Resources.Common_Save;
            btnCancel.Text = Resources.Common_Cancel;
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            lblSpeed = new Label();
            rbFast = new RadioButton();
            rbStable = new RadioButton();
            panelButtons = new Panel();
            btnSave = new Button();
            btnCancel = new Button();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblSpeed
            // 
            lblSpeed.AutoSize = true;
            lblSpeed.Dock = DockStyle.Top;
            lblSpeed.Name = "lblSpeed";
            lblSpeed.Padding = new Padding(0, 0, 0, 5);
            lblSpeed.TabIndex = 0;
            // 
            // rbFast
            // 
            rbFast.Dock = DockStyle.Top;
            rbFast.Name = "rbFast";
            rbFast.TabIndex = 1;
            // 
            // rbStable
            // 
            rbStable.Dock = DockStyle.Top;
            rbStable.Name = "rbStable";
            rbStable.TabIndex = 2;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(btnSave);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(264, 25);
            panelButtons.TabIndex = 3;
            // 
            // btnSave
            // 
            btnSave.AutoSize = true;
            btnSave.DialogResult = DialogResult.OK;
            btnSave.Dock = DockStyle.Right;
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(75, 25);
            btnSave.TabIndex = 4;
            btnSave.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.AutoSize = true;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Dock = DockStyle.Right;
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.TabIndex = 5;
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // FrmSettings
            // 
            AcceptButton = btnSave;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(284, 131);
            Controls.Add(panelButtons);
            Controls.Add(rbStable);
            Controls.Add(rbFast);
            Controls.Add(lblSpeed);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmSettings";
            Padding = new Padding(10);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
