/*
 * Takes the server address and access code and refuses a pair that is already stored. It then
 * tests the connection on a pool thread, with its own controls locked and a disable sent on
 * channel 30. When the test ends, it releases both. On success it adds a Connection to DbManager,
 * saves it and sends the new id on channel 20. The control also re-translates itself on
 * LanguageChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Db;
using TheraMon2Client.EventAggregator;
using TheraMon2Client.Models;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    /// <summary>
    /// Shown while no connection is stored: the user enters the address and access code of the
    /// server. A connection that passes the test is stored and published on channel 20, so the
    /// main window connects to it; channel 30 keeps the main window busy during the test.
    /// </summary>
    public class UcFirstConnection : UserControl, IView
    {
        #region Fields

        private readonly ICommunicationService _communicationService;

        private Label lblTitle;
        private Label lblDesc;
        private GroupBox groupAccessData;
        private Label lblAddress;
        private TextBox txtBoxAddress;
        private Label lblAccessCode;
        private TextBox txtBoxAccessCode;
        private Panel panelButtons;
        private Button btnConnect;
        private ProgressBar progressBar;
        private Label lblInfo;

        #endregion

        #region Constructor

        public UcFirstConnection(ICommunicationService communicationService)
        {
            _communicationService = communicationService;

            InitializeComponent();
            TranslateView();
            // Keeps the texts in the selected language while the control is shown.
            this.Subscribe(MessageType.LanguageChanged, message => TranslateView());
        }

        #endregion

        #region Methods

        private void TranslateView()
        {
            lblTitle.Text = Resources.UcFirstConnection_ConnectToServer;
            lblDesc.Text = Resources.UcFirstConnection_Desc;
            groupAccessData.Text = Resources.UcFirstConnection_AccessData;
            lblAddress.Text = Resources.UcFirstConnection_Address;
            lblAccessCode.Text = Resources.UcFirstConnection_AccessCode;
            btnConnect.Text = Resources.Button_Connect;
            lblInfo.Text = Resources.UcFirstConnection_Info;
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        private delegate void LockDelegate(bool lockControls);

        /// <summary>
        /// The continuation calls this from a pool thread, so it re-enters through Invoke on the UI
        /// thread. Invoke waits until the controls have been updated.
        /// </summary>
        private void Lock(bool lockControls)
        {
            if (InvokeRequired)
            {
                Invoke(new LockDelegate(Lock), new object[] { lockControls });
                return;
            }

            txtBoxAddress.Enabled = !lockControls;
            txtBoxAccessCode.Enabled = !lockControls;
            btnConnect.Enabled = !lockControls;
            // The marquee bar is visible only while the controls are locked.
            progressBar.Visible = lockControls;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            var address = txtBoxAddress.Text.Trim();
            var code = txtBoxAccessCode.Text.Trim();
            // Checks the trimmed values before any test, so the same address and code are never
            // stored twice.
            if (DbManager.Instance.ConnectionExists(address, code))
            {
                MessageBox.Show(Resources.Err_ConnectionExists, Resources.Err_Dialog_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Locking before the test starts stops a second click from starting another test.
            Lock(true);
            this.Send(30, new KeyValuePair<string, object>("disable", true));
            // The pool thread does not share the UI thread's culture, so the culture is captured
            // here and handed to the test and the continuation.
            var culture = Thread.CurrentThread.CurrentUICulture;
            // The test runs on a pool thread; so does the main window's connection to the stored
            // connection, which the published id starts.
            Task.Factory.StartNew(() => _communicationService.TestConnection(address, code, culture)).ContinueWith(result =>
            {
                // Makes the Resources texts shown from this thread use the user's language.
                Thread.CurrentThread.CurrentUICulture = culture;
                var connRes = result.Result;
                // Re-enables the main window and the controls before checking the result, so a
                // failed test leaves neither of them locked.
                this.Send(30, new KeyValuePair<string, object>("disable", false));
                Lock(false);
                if (!connRes.Success)
                {
                    MessageBox.Show(connRes.ErrorMessage, Resources.Err_Dialog_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Address and code are the trimmed inputs. The instance name and type come from
                // the test result.
                var connection = new Connection
                {
                    Id = DbManager.Instance.GetNextId(),
                    InstanceName = connRes.InstanceName,
                    BaseUrl = address,
                    Code = code,
                    Type = connRes.Type
                };
                DbManager.Instance.Database.Connections.Add(connection);
                // Saving before publishing means the receiver of the id already finds the
                // connection stored.
                DbManager.Instance.Save();
                // Channel 20 carries only the id, not the Connection object.
                this.Send(20, new KeyValuePair<string, object>("connection", connection.Id));
            });
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            lblTitle = new Label();
            lblDesc = new Label();
            groupAccessData = new GroupBox();
            lblAddress = new Label();
            txtBoxAddress = new TextBox();
            lblAccessCode = new Label();
            txtBoxAccessCode = new TextBox();
            panelButtons = new Panel();
            btnConnect = new Button();
            progressBar = new ProgressBar();
            lblInfo = new Label();
            groupAccessData.SuspendLayout();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(600, 35);
            lblTitle.TabIndex = 0;
            // 
            // lblDesc
            // 
            lblDesc.Dock = DockStyle.Top;
            lblDesc.Name = "lblDesc";
            lblDesc.Size = new Size(600, 40);
            lblDesc.TabIndex = 1;
            // 
            // groupAccessData
            // 
            groupAccessData.Controls.Add(panelButtons);
            groupAccessData.Controls.Add(txtBoxAccessCode);
            groupAccessData.Controls.Add(lblAccessCode);
            groupAccessData.Controls.Add(txtBoxAddress);
            groupAccessData.Controls.Add(lblAddress);
            groupAccessData.Dock = DockStyle.Top;
            groupAccessData.Name = "groupAccessData";
            groupAccessData.Padding = new Padding(10);
            groupAccessData.Size = new Size(600, 150);
            groupAccessData.TabIndex = 2;
            groupAccessData.TabStop = false;
            // 
            // lblAddress
            // 
            lblAddress.AutoSize = true;
            lblAddress.Dock = DockStyle.Top;
            lblAddress.Name = "lblAddress";
            lblAddress.Padding = new Padding(0, 0, 0, 5);
            lblAddress.TabIndex = 0;
            // 
            // txtBoxAddress
            // 
            txtBoxAddress.Dock = DockStyle.Top;
            txtBoxAddress.Name = "txtBoxAddress";
            txtBoxAddress.TabIndex = 1;
            // 
            // lblAccessCode
            // 
            lblAccessCode.AutoSize = true;
            lblAccessCode.Dock = DockStyle.Top;
            lblAccessCode.Name = "lblAccessCode";
            lblAccessCode.Padding = new Padding(0, 5, 0, 5);
            lblAccessCode.TabIndex = 2;
            // 
            // txtBoxAccessCode
            // 
            txtBoxAccessCode.Dock = DockStyle.Top;
            txtBoxAccessCode.MaximumSize = new Size(125, 20);
            txtBoxAccessCode.Name = "txtBoxAccessCode";
            txtBoxAccessCode.Size = new Size(125, 20);
            txtBoxAccessCode.TabIndex = 3;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(progressBar);
            panelButtons.Controls.Add(btnConnect);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(580, 25);
            panelButtons.TabIndex = 4;
            // 
            // btnConnect
            // 
            btnConnect.AutoSize = true;
            btnConnect.Dock = DockStyle.Right;
            btnConnect.Image = Resources.connect;
            btnConnect.ImageAlign = ContentAlignment.MiddleLeft;
            btnConnect.Name = "btnConnect";
            btnConnect.Size = new Size(100, 25);
            btnConnect.TabIndex = 5;
            btnConnect.TextAlign = ContentAlignment.MiddleRight;
            btnConnect.UseVisualStyleBackColor = true;
            btnConnect.Click += btnConnect_Click;
            // 
            // progressBar
            // 
            progressBar.Dock = DockStyle.Left;
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(100, 25);
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.TabIndex = 6;
            progressBar.Visible = false;
            // 
            // lblInfo
            // 
            lblInfo.Dock = DockStyle.Top;
            lblInfo.Name = "lblInfo";
            lblInfo.Padding = new Padding(0, 10, 0, 0);
            lblInfo.Size = new Size(600, 50);
            lblInfo.TabIndex = 3;
            // 
            // UcFirstConnection
            // 
            Controls.Add(lblInfo);
            Controls.Add(groupAccessData);
            Controls.Add(lblDesc);
            Controls.Add(lblTitle);
            Name = "UcFirstConnection";
            Padding = new Padding(20);
            Size = new Size(640, 320);
            groupAccessData.ResumeLayout(false);
            groupAccessData.PerformLayout();
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
