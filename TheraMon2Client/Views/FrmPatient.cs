/*
 * Lists the patients that the communication service returns for the search text and hands back the
 * id of the one the user selects. OnLoad shows the current connection's instance name and runs a
 * first search, and each click on the search button searches again. Enter triggers the search, not
 * OK, because the search button is the form's AcceptButton. After the dialog ends with OK, the
 * caller reads GetSelectedClientId.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;
using TheraMon2Client.Models;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    /// <summary>
    /// Searches the patients of the current connection and lets the user pick the one the chip is
    /// assigned to.
    /// </summary>
    public class FrmPatient : Form
    {
        #region Fields

        private readonly ICommunicationService _communicationService;
        private bool _techVersion;

        private Label lblTitle;
        private Label lblDesc;
        private Label lblInfo;
        private Panel panelSearch;
        private TextBox txtBoxSearch;
        private Button btnSearch;
        private ListBox lstPatients;
        private Panel panelButtons;
        private Button btnOk;
        private Button btnCancel;

        #endregion

        #region Constructor

        public FrmPatient(ICommunicationService communicationService)
        {
            _communicationService = communicationService;

            InitializeComponent();
            TranslateView();
        }

        #endregion

        #region Methods

        public Connection CurrentConnection { get; set; }

        /// <summary>
        /// The technician's version shows the texts for a new treatment of a laboratory.
        /// </summary>
        public void SetTechVersion(bool techVersion)
        {
            // The constructor has already translated with the default false, so the texts are
            // applied again here for the flag to take effect after construction.
            _techVersion = techVersion;
            TranslateView();
        }

        public Guid GetSelectedClientId()
        {
            var client = lstPatients.SelectedItem as Client;
            // Gives Guid.Empty when no row is selected, for example when OK is pressed on an empty
            // result list.
            return client == null ? Guid.Empty : client.Id;
        }

        private void TranslateView()
        {
            Text = Resources.FrmPatient_Info;
            lblTitle.Text = _techVersion ? Resources.FrmPatient_Title_Tech : Resources.FrmPatient_Title;
            lblDesc.Text = _techVersion ? Resources.FrmPatient_Desc_Tech : Resources.FrmPatient_Desc;
            btnOk.Text = Resources.Common_Confirm;
            btnCancel.Text = Resources.Common_Cancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // CurrentConnection has to be set before the form is shown; otherwise the caption
            // stays empty.
            lblInfo.Text = CurrentConnection == null ? string.Empty : CurrentConnection.InstanceName;
            // The search box is still empty here, so the first list is whatever the service
            // returns for an empty string.
            Search();
        }

        private void Search()
        {
            lstPatients.Items.Clear();
            // Clearing first makes each search replace the list instead of appending to it;
            // Cast<object> is there because AddRange takes an object array.
            lstPatients.Items.AddRange(_communicationService.SearchPatients(txtBoxSearch.Text.Trim()).Cast<object>().ToArray());
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            Search();
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            lblTitle = new Label();
            lblDesc = new Label();
            lblInfo = new Label();
            panelSearch = new Panel();
            txtBoxSearch = new TextBox();
            btnSearch = new Button();
            lstPatients = new ListBox();
            panelButtons = new Panel();
            btnOk = new Button();
            btnCancel = new Button();
            panelSearch.SuspendLayout();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Font = new Font("Microsoft Sans Serif", 10.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(424, 25);
            lblTitle.TabIndex = 0;
            // 
            // lblDesc
            // 
            lblDesc.Dock = DockStyle.Top;
            lblDesc.Name = "lblDesc";
            lblDesc.Size = new Size(424, 20);
            lblDesc.TabIndex = 1;
            // 
            // lblInfo
            // 
            lblInfo.Dock = DockStyle.Top;
            lblInfo.ForeColor = Color.Gray;
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(424, 20);
            lblInfo.TabIndex = 2;
            // 
            // panelSearch
            // 
            panelSearch.Controls.Add(txtBoxSearch);
            panelSearch.Controls.Add(btnSearch);
            panelSearch.Dock = DockStyle.Top;
            panelSearch.Name = "panelSearch";
            panelSearch.Size = new Size(424, 25);
            panelSearch.TabIndex = 3;
            // 
            // txtBoxSearch
            // 
            txtBoxSearch.Dock = DockStyle.Fill;
            txtBoxSearch.Name = "txtBoxSearch";
            txtBoxSearch.TabIndex = 4;
            // 
            // btnSearch
            // 
            btnSearch.Dock = DockStyle.Right;
            btnSearch.Image = Resources.Search;
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new Size(30, 25);
            btnSearch.TabIndex = 5;
            btnSearch.UseVisualStyleBackColor = true;
            btnSearch.Click += btnSearch_Click;
            // 
            // lstPatients
            // 
            lstPatients.Dock = DockStyle.Fill;
            lstPatients.Name = "lstPatients";
            lstPatients.TabIndex = 6;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(btnOk);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(424, 25);
            panelButtons.TabIndex = 7;
            // 
            // btnOk
            // 
            btnOk.AutoSize = true;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Dock = DockStyle.Right;
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 25);
            btnOk.TabIndex = 8;
            btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.AutoSize = true;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Dock = DockStyle.Right;
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.TabIndex = 9;
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // FrmPatient
            // 
            AcceptButton = btnSearch;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(444, 300);
            Controls.Add(lstPatients);
            Controls.Add(panelButtons);
            Controls.Add(panelSearch);
            Controls.Add(lblInfo);
            Controls.Add(lblDesc);
            Controls.Add(lblTitle);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(300, 250);
            Name = "FrmPatient";
            Padding = new Padding(10);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            panelSearch.ResumeLayout(false);
            panelSearch.PerformLayout();
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
