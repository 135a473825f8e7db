/*
 * Edits a stored server connection made of an address and an access code. The constructor loads
 * the connection with the given id from DbManager's database. On save, duplicates are first
 * rejected through ConnectionExists; then the controls are locked and the connection is tested on
 * a background task. Only when the service reports success is the connection created or updated
 * and the database saved, after which the dialog closes with OK. Otherwise the service's error
 * message is shown and the controls are unlocked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Db;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    public class FrmEditConnection : Form
    {
        #region Fields

        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// This field is not readonly because saving under an unknown id replaces it with the id
        /// from DbManager.GetNextId.
        /// </summary>
        private int _id;

        private IContainer components;
        private Label lblAddress;
        private TextBox txtBoxAddress;
        private Label lblAccessCode;
        private TextBox txtBoxAccessCode;
        private Button btnCancel;
        private Panel panelButtons;
        private Button btnSave;
        private ProgressBar progressBar;

        #endregion

        #region Constructor

        public FrmEditConnection(int id, ICommunicationService communicationService)
        {
            _id = id;
            _communicationService = communicationService;
            
            InitializeComponent();

            TranslateView();

            // If no stored connection has this id, the fields stay empty and DialogResult is
            // preset to Cancel.
            var conn = DbManager.Instance.Database.Connections.FirstOrDefault(c => c.Id == _id);
            if (conn == null)
            {
                DialogResult = DialogResult.Cancel; 
                return;
            }
            txtBoxAddress.Text = conn.BaseUrl;
            txtBoxAccessCode.Text = conn.Code;
        }

        #endregion

        #region Methods

        /// <summary>
        /// After a new connection has been saved, this returns the newly assigned id, not the one
        /// passed to the constructor.
        /// </summary>
        protected int ConnectionId
        {
            get { return _id; }
        }

        private void TranslateView()
        {
            lblAddress.Text = Resources.UcFirstConnection_Address;
            lblAccessCode.Text = Resources.UcFirstConnection_AccessCode;
            btnSave.Text = Resources.Common_Save;
            btnCancel.Text = Resources.Common_Cancel;
            Text = Resources.FrmEditConnection_Title;
        }

        /// <summary>
        /// This is the signature used to re-enter Lock through Control.Invoke.
        /// </summary>
        private delegate void LockDelegate(bool lockControls);

        /// <summary>
        /// This can be called from the task continuation on a pool thread, so it re-invokes itself
        /// on the UI thread.
        /// </summary>
        private void Lock(bool lockControls)
        {
            if (InvokeRequired)
            {
                Invoke(new LockDelegate(Lock), new object[] { lockControls });
            }
            else
            {
                txtBoxAccessCode.Enabled = !lockControls;
                txtBoxAddress.Enabled = !lockControls;
                btnSave.Enabled = !lockControls;
                btnCancel.Enabled = !lockControls;
                // Hiding the control box removes the title-bar close button, so the dialog cannot
                // be closed while a test runs.
                ControlBox = !lockControls;
                progressBar.Visible = lockControls;
                // DoEvents lets the changed enabled states and the progress bar repaint before the
                // caller continues.
                Application.DoEvents();
            }
        }

        private delegate void SuccessDelegate();

        /// <summary>
        /// Success follows the same marshalling pattern as Lock but takes no argument.
        /// </summary>
        private void Success()
        {
            if (InvokeRequired)
            {
                Invoke(new SuccessDelegate(Success));
            }
            else
            {
                DialogResult = DialogResult.OK;
                Application.DoEvents();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The trimmed address and code are checked together with _id; on a match, an error is
            // shown and the dialog stays open without running a test.
            if (DbManager.Instance.ConnectionExists(txtBoxAddress.Text.Trim(), txtBoxAccessCode.Text.Trim(), _id))
            {
                MessageBox.Show(Resources.Err_ConnectionExists, Resources.Err_Dialog_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Locking before the task starts stops edits and repeated Save clicks until a path
            // calls Lock(false).
            Lock(true);
            Application.DoEvents();
            try
            {
                // The culture is captured on the UI thread because pool threads carry their own.
                // The service receives it, and the continuation restores it so Resources lookups
                // there use the user's language.
                var culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                // The connection test runs off the UI thread so the dialog stays responsive while
                // the progress bar is shown.
                var testTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    return _communicationService.TestConnection(txtBoxAddress.Text.Trim(), txtBoxAccessCode.Text.Trim(), culture);
                });
                // No scheduler is given, so the continuation runs on a pool thread, and UI updates
                // go through Lock and Success, which marshal via Invoke.
                testTask.ContinueWith(result =>
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                    // Result rethrows as an AggregateException if the test task faulted.
                    var connRes = result.Result;
                    if (connRes.Success)
                    {
                        // The lookup is repeated at save time because a missing id is what marks
                        // this dialog as creating a new connection.
                        var conn = DbManager.Instance.Database.Connections.FirstOrDefault(c => c.Id == _id);
                        if (conn == null)
                        {
                            // A new connection (FrmNewConnection) is added under the next free id.
                            conn = new Models.Connection { Id = _id = DbManager.Instance.GetNextId() };
                            DbManager.Instance.Database.Connections.Add(conn);
                        }

                        conn.InstanceName = connRes.InstanceName;
                        conn.Type = connRes.Type;
                        conn.BaseUrl = txtBoxAddress.Text.Trim();
                        conn.Code = txtBoxAccessCode.Text.Trim();
                        // The stored connection is updated only after a successful test, taking
                        // the server's instance name and type.
                        DbManager.Instance.Save();

                        Lock(false);
                        Application.DoEvents();
                        // Setting DialogResult to OK closes the modal dialog.
                        Success();
                    }
                    else
                    {
                        // The error text comes from the service, and the dialog stays open so the
                        // inputs can be corrected and saved again.
                        MessageBox.Show(connRes.ErrorMessage, Resources.Err_Dialog_Title, MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        Lock(false);
                        Application.DoEvents();
                    }
                });
            }
            catch
            {
                // This is reached only when starting the task throws; exceptions inside the task
                // or the continuation never arrive here.
                MessageBox.Show(Resources.Err_Unknown, Resources.Err_Dialog_Title, MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                Lock(false);
                Application.DoEvents();
            }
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

        /// <summary>
        /// Top-docked controls are added last-to-first because WinForms docks in reverse z-order.
        /// lblAddress, added last, takes the topmost position, and panelButtons is docked along the
        /// bottom.
        /// </summary>
        private void InitializeComponent()
        {
            lblAddress = new Label();
            txtBoxAddress = new TextBox();
            lblAccessCode = new Label();
            txtBoxAccessCode = new TextBox();
            btnCancel = new Button();
            panelButtons = new Panel();
            progressBar = new ProgressBar();
            btnSave = new Button();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblAddress
            // 
            lblAddress.AutoSize = true;
            lblAddress.Dock = DockStyle.Top;
            lblAddress.Location = new Point(10, 10);
            lblAddress.Name = "lblAddress";
            lblAddress.Padding = new Padding(0, 0, 0, 5);
            lblAddress.Size = new Size(45, 18);
            lblAddress.TabIndex = 0;
            lblAddress.Text = "Adresse";
            // 
            // txtBoxAddress
            // 
            txtBoxAddress.Dock = DockStyle.Top;
            txtBoxAddress.Location = new Point(10, 28);
            txtBoxAddress.Name = "txtBoxAddress";
            txtBoxAddress.Size = new Size(424, 20);
            txtBoxAddress.TabIndex = 1;
            // 
            // lblAccessCode
            // 
            lblAccessCode.AutoSize = true;
            lblAccessCode.Dock = DockStyle.Top;
            lblAccessCode.Location = new Point(10, 48);
            lblAccessCode.Name = "lblAccessCode";
            lblAccessCode.Padding = new Padding(0, 5, 0, 5);
            lblAccessCode.Size = new Size(73, 23);
            lblAccessCode.TabIndex = 2;
            lblAccessCode.Text = "Zugangscode";
            // 
            // txtBoxAccessCode
            // 
            txtBoxAccessCode.Dock = DockStyle.Top;
            txtBoxAccessCode.Location = new Point(10, 71);
            txtBoxAccessCode.MaximumSize = new Size(125, 20);
            txtBoxAccessCode.Name = "txtBoxAccessCode";
            txtBoxAccessCode.Size = new Size(125, 20);
            txtBoxAccessCode.TabIndex = 3;
            // 
            // btnCancel
            // 
            btnCancel.AutoSize = true;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Dock = DockStyle.Right;
            btnCancel.Location = new Point(349, 0);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(progressBar);
            panelButtons.Controls.Add(btnSave);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new Point(10, 106);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(424, 25);
            panelButtons.TabIndex = 6;
            // 
            // progressBar
            // 
            progressBar.Dock = DockStyle.Left;
            progressBar.Location = new Point(0, 0);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(100, 25);
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.TabIndex = 7;
            progressBar.Visible = false;
            // 
            // btnSave
            // 
            btnSave.AutoSize = true;
            btnSave.Dock = DockStyle.Right;
            btnSave.Location = new Point(274, 0);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(75, 25);
            btnSave.TabIndex = 6;
            btnSave.Text = "Speichern";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;
            // 
            // FrmEditConnection
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(444, 141);
            Controls.Add(panelButtons);
            Controls.Add(txtBoxAccessCode);
            Controls.Add(lblAccessCode);
            Controls.Add(txtBoxAddress);
            Controls.Add(lblAddress);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(300, 179);
            Name = "FrmEditConnection";
            Padding = new Padding(10);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Verbindung anlegen";
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
