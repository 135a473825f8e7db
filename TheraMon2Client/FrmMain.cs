namespace TheraMon2Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using Communication.Interfaces;

    using DataTerminal.Interfaces;

    using Db;

    using EventAggregator;

    using Ninject;
    using Ninject.Parameters;

    using Properties;

    using TheraMon2Client.Models;
    using TheraMon2Client.Views;

    /// <summary>
    /// The form main.
    /// </summary>
    public partial class FrmMain : Form
    {
        #region Fields

        /// <summary>
        /// The _data terminal service.
        /// </summary>
        private readonly IDataTerminalService _dataTerminalService;
        
        /// <summary>
        /// The _communication service.
        /// </summary>
        private readonly ICommunicationService _communicationService;

        /// <summary>
        /// The _ignore language changed.
        /// </summary>
        private bool _ignoreLanguageChanged;

        /// <summary>
        /// The window initialized.
        /// </summary>
        private bool _windowInitialized;

        /// <summary>
        /// The current connection.
        /// </summary>
        internal Connection CurrentConnection;

        /// <summary>
        /// The _kernel.
        /// </summary>
        private readonly IKernel _kernel;

        /// <summary>
        /// The _ignore connection changed.
        /// </summary>
        private bool _ignoreConnectionChanged;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FrmMain"/> class.
        /// </summary>
        /// <param name="kernel">
        /// The kernel.
        /// </param>
        /// <param name="dataTerminalService">
        /// The data Terminal Service.
        /// </param>
        /// <param name="communicationService">
        /// The Communication Service.
        /// </param>
        public FrmMain(
            IKernel kernel,
            IDataTerminalService dataTerminalService,
            ICommunicationService communicationService)
        {
            this._kernel = kernel;
            this._dataTerminalService = dataTerminalService;
            this._communicationService = communicationService;
            // Both ignore flags start set, so that filling the combo boxes during setup does not
            // fire connection or language changes before the form has loaded.
            this._ignoreLanguageChanged = true;
            this._ignoreConnectionChanged = true;
            this.CurrentConnection = null;

            this.InitializeComponent();
            // The saved placement is applied before the form is first shown, so that StartPosition
            // and DesktopBounds still take effect.
            this.RestoreWindow();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The on load.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnLoad(EventArgs e)
        {
            // Reload Database
            DbManager.Instance.Reload();

            // Disable Connection Status
            this.SetConnectedState(false);
            
            // Setup Application
            this.Setup();

            // Subscribe to Events
            this.Subscribe(MessageType.ReaderMessage, this.StatusMessageReceived);
            // These are event channel ids that other views publish on. Each handler must
            // match the keys it reads from that message.
            this.Subscribe(20, this.ConnectionSelected);
            this.Subscribe(30, this.SetLongRunningTask);
            this.Subscribe(MessageType.SetReading, this.SetReading);

            // The menu texts are set only after Setup, so they use the culture that Setup chose.
            this.Translate();
            base.OnLoad(e);
        }

        /// <summary>
        /// The connection starts in OnShown rather than OnLoad, so the window is already visible
        /// while the server is being contacted.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Initialize Connections
            this.RefreshConnections();

            // Check if app needs to do it's first time setup
            if (this.CurrentConnection == null)
            {
                this.SetView(-2);
                return;
            }

            // Set Connection
            Application.DoEvents();
            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // SetConnection runs on a worker task so the form stays responsive while the server is
            // contacted. The UI culture is captured first and passed in because a pool thread does
            // not inherit the form thread's CurrentUICulture, and the status texts read from
            // Resources would otherwise come out in the wrong language. A failure ends the busy
            // state and shows its message in the status bar.
            Task.Factory.StartNew(() => this.SetConnection(this.CurrentConnection.Id, currentCulture))
                .ContinueWith(t => { this.SetStatusMessage(t.Exception.GetBaseException().Message); this.SetApplicationStatus(false); }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, scheduler);
            Application.DoEvents();
        }

        /// <summary>
        /// The on closed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnClosed(EventArgs e)
        {
            // SaveWindow writes WindowState only; the bounds were already stored by
            // TrackWindowState while the window was in the Normal state.
            base.OnClosed(e);

            // Last will and testament
            this.SaveWindow();

            // Deactivate current view
            if (this.contentPanel.Controls.Count > 0)
            {
                var view = this.contentPanel.Controls[0] as IView;
                if (view != null)
                {
                    view.Deactivate();
                }
            }

            // Stop Service
            if (this._dataTerminalService != null)
            {
                if (this._dataTerminalService.IsReaderRunning())
                {
                    this._dataTerminalService.StopReader();
                }
            }

            // Stop Service
            if (this._communicationService != null)
            {
                // The communication service is disposed here, so the form owns its lifetime.
                this._communicationService.Dispose();
            }
            
        }

        /// <summary>
        /// The on resize.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.TrackWindowState();
        }

        /// <summary>
        /// The on move.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            this.TrackWindowState();
        }

        /// <summary>
        /// The setup.
        /// </summary>
        private void Setup()
        {
            
            // Set Update speed for datareader
            this._dataTerminalService.SetIntervall(Settings.Default.ReaderInterval);

            // Get current UI 
            var selectedLanguage = 0;
            var i = 0;
            foreach (var lang in this.GetLanguages())
            {
                this.comboBoxLanguage.Items.Add(lang);
                if (lang.TwoLetterISOLanguageName == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    selectedLanguage = i;
                }

                i++;
            }

            this.comboBoxLanguage.ComboBox.DisplayMember = "NativeName";
            this.comboBoxLanguage.SelectedIndex = selectedLanguage;
            // The language flag is cleared only after the first selection, so that the initial
            // fill does not save a language the user never picked.
            this._ignoreLanguageChanged = false;

            // A saved two-letter language wins over the system UI language. If neither matches de
            // or en, index 0 (German) is used.
            if (Settings.Default.Languange.Length != 0)
            {
                selectedLanguage = 0;
                i = 0;

                foreach (CultureInfo lang in this.comboBoxLanguage.Items)
                {
                    if (lang.TwoLetterISOLanguageName == Settings.Default.Languange)
                    {
                        selectedLanguage = i;
                    }

                    i++;
                }

                this.comboBoxLanguage.SelectedIndex = selectedLanguage;
            }
            else
            {
                var currentLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                selectedLanguage = 0;
                i = 0;

                foreach (CultureInfo lang in this.comboBoxLanguage.Items)
                {
                    if (lang.TwoLetterISOLanguageName == currentLanguage)
                    {
                        selectedLanguage = i;
                    }

                    i++;
                }

                this.comboBoxLanguage.SelectedIndex = selectedLanguage;
            }

            // This applies and saves the culture even when SelectedIndex did not change, because
            // setting the same index raises no event.
            this.SetCurrentCulture(((CultureInfo)this.comboBoxLanguage.SelectedItem).TwoLetterISOLanguageName);
            if (DbManager.Instance.Database.Connections != null)
            {
                if (DbManager.Instance.Database.Connections.Count > 0)
                {
                    // The connection marked LastUsed is preferred; otherwise the lowest Id is
                    // used. With an empty or null list CurrentConnection stays null, and OnShown
                    // then shows the first-connection view.
                    this.CurrentConnection = DbManager.Instance.Database.Connections.FirstOrDefault(c => c.LastUsed)
                                             ?? DbManager.Instance.Database.Connections.OrderBy(c => c.Id).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// The set connection.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="info">
        /// The info.
        /// </param>
        private void SetConnection(int id, CultureInfo info)
        {
            // This must come before any Resources lookup in this method, so that the status
            // messages match the language chosen in the combo box.
            Thread.CurrentThread.CurrentUICulture = info;
            this.SetApplicationStatus(true);
            this.SetStatusMessage(Resources.Connection_ConnectToServer);
            var connection = DbManager.Instance.Database.Connections.FirstOrDefault(c => c.Id == id);
            if (connection != null)
            {
                // BaseUrl and Code are trimmed so that stray spaces from the stored connection are
                // never sent to the server.
                var result = this._communicationService.SetConnection(connection.BaseUrl.Trim(), connection.Code.Trim());
                if (result.Success)
                {
                    this.SetStatusMessage(Resources.Connection_Connected);
                    // ResetLastUsed runs before the flag is set on this connection, so that at
                    // most one stored connection carries LastUsed. Setup depends on that when it
                    // picks the connection to open at startup.
                    DbManager.Instance.ResetLastUsed();
                    this.CurrentConnection = connection;
                    this.CurrentConnection.LastUsed = true;
                    // InstanceName and Type come from the server's reply and are saved, so the
                    // combo box label and the view type stay current without reconnecting.
                    this.CurrentConnection.InstanceName = result.InstanceName;
                    this.CurrentConnection.Type = result.Type;
                    DbManager.Instance.Save();
                    // The server reports the view type: 1 gives UcStandard, 2 gives UcTech, and
                    // any other value falls back to UcStart.
                    this.SetView(this.CurrentConnection.Type);
                    this.SetConnectedState(true);
                }
                else
                {
                    this.SetConnectedState(false);
                    this.SetStatusMessage(Resources.Conection_NotConnected);
                    // A failed connection still becomes the current one, so reconnect, edit and
                    // delete keep acting on it. The start view (-1) replaces whatever view was
                    // showing before.
                    this.CurrentConnection = connection;
                    this.SetView(-1);
                    MessageBox.Show(result.ErrorMessage, Resources.Err_Dialog_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The list is rebuilt after every attempt so the combo box shows the updated
                // InstanceName and selects the current connection. RefreshConnections marshals
                // itself to the UI thread when called from the worker.
                this.RefreshConnections();
            }

            // The controls are re-enabled on both the success and the failure path. If the id is
            // no longer in the database, the method only toggles the busy state.
            this.SetApplicationStatus(false);
        }

        /// <summary>
        /// Refreshes the connections.
        /// </summary>
        private void RefreshConnections()
        {
            if (this.InvokeRequired)
            {
                Invoke(new RefreshConnectionsDelegate(this.RefreshConnections));
                return;
            }

            // Clearing and refilling Items raises SelectedIndexChanged. The flag stops those
            // events from starting a new connection while the list is rebuilt.
            this._ignoreConnectionChanged = true;
            this.comboBoxConnections.Items.Clear();
            this.comboBoxConnections.ComboBox.DisplayMember = "InstanceName";
            this.comboBoxConnections.ComboBox.ValueMember = "Id";

            foreach (Connection connection in DbManager.Instance.Database.Connections)
            {
                this.comboBoxConnections.Items.Add(connection);
            }

            // Selection works by reference, so CurrentConnection must be the same object held in
            // the database list; otherwise nothing is selected.
            this.comboBoxConnections.ComboBox.SelectedItem = this.CurrentConnection;

            // Disable Connection
            if (this.comboBoxConnections.Items.Count == 0)
            {
                this.comboBoxConnections.Enabled = false;
                this.btnNewConnection.Enabled = false;
                this.btnReconnect.Enabled = false;
                this.btnEditConnection.Enabled = false;
                this.btnDeleteConnection.Enabled = false;
                this.btnConnect.Enabled = false;
            }
            else
            {
                this.comboBoxConnections.Enabled = true;
                this.btnNewConnection.Enabled = true;
                this.btnReconnect.Enabled = true;
                this.btnEditConnection.Enabled = true;
                this.btnDeleteConnection.Enabled = true;
                this.btnConnect.Enabled = true;
            }

            // From here on, a change made by the user in the combo box connects to the chosen
            // server.
            this._ignoreConnectionChanged = false;
        }

        /// <summary>
        /// The get languages.
        /// </summary>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Globalization.CultureInfo].
        /// </returns>
        private List<CultureInfo> GetLanguages()
        {
            // The order matters: index 0 is the fallback language in Setup.
            return new List<CultureInfo> { CultureInfo.GetCultureInfo("de"), CultureInfo.GetCultureInfo("en") };
        }

        /// <summary>
        /// The set culture.
        /// </summary>
        /// <param name="cCulture">
        /// The c culture.
        /// </param>
        private void SetCurrentCulture(string cCulture)
        {
            if (!this._ignoreLanguageChanged)
            {
                // Both the UI culture and the formatting culture are switched, so resource texts
                // and number or date formats agree.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(cCulture);
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(cCulture);
                // The reader service reports on threads of its own.
                this._dataTerminalService.SetCulture(CultureInfo.GetCultureInfo(cCulture));
                // Other views receive the new language on its channel under the key "language" and
                // translate themselves.
                this.Send(MessageType.LanguageChanged, new KeyValuePair<string, object>("language", cCulture));
                Settings.Default.Languange = cCulture;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The combo box language_ selected index changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetCurrentCulture(((CultureInfo)this.comboBoxLanguage.SelectedItem).TwoLetterISOLanguageName);
            this.Translate();
        }

        /// <summary>
        /// Translates the menu items.
        /// </summary>
        private void Translate()
        {
            this.mnuFiles.Text = Resources.Menu_Files;
            this.mnuFileExit.Text = Resources.Menu_Exit;
            this.mnuAbout.Text = Resources.Menu_About;
            this.mnuSettings.Text = Resources.Menu_Settings;
            this.mnuHelp.Text = Resources.Menu_Help;
            this.btnConnect.ToolTipText = Resources.Button_Connect;
            this.btnDeleteConnection.ToolTipText = Resources.Button_Delete;
            this.btnEditConnection.ToolTipText = Resources.Button_Edit;
            this.btnNewConnection.ToolTipText = Resources.Button_New;
            this.btnReconnect.ToolTipText = Resources.Button_Reconnect;
        }

        /// <summary>
        /// The restore window.
        /// </summary>
        private void RestoreWindow()
        {
            this.WindowState = FormWindowState.Normal;
            this.StartPosition = FormStartPosition.WindowsDefaultBounds;
            // The saved bounds are used only when they intersect the working area of some screen.
            // This keeps a window saved on a since-removed monitor from opening off-screen.
            if (Settings.Default.WindowPosition != Rectangle.Empty && this.IsVisibleOnAnyScreen(Settings.Default.WindowPosition))
            {
                this.StartPosition = FormStartPosition.Manual;
                this.DesktopBounds = Settings.Default.WindowPosition;
                this.WindowState = Settings.Default.WindowState;
            }
            else
            {
                this.StartPosition = FormStartPosition.WindowsDefaultLocation;
                if (Settings.Default.WindowPosition != Rectangle.Empty)
                {
                    // Off-screen bounds still keep their size, while Windows picks the location.
                    this.Size = Settings.Default.WindowPosition.Size;
                }
            }

            // Sizes under 150x100, or a saved minimized state, reset the window to 800x500 centred
            // on the screen. The MinimumSize of 500x500 then still applies on top of this.
            if (this.Size.Width < 150 || this.Size.Height < 100 || this.WindowState == FormWindowState.Minimized)
            {
                this.Width = 800;
                this.Height = 500;
                this.WindowState = FormWindowState.Normal;
                this.StartPosition = FormStartPosition.CenterScreen;
            }

            // Until this flag is set, resize and move events come from construction and must not
            // overwrite the saved bounds.
            this._windowInitialized = true;
        }

        /// <summary>
        /// The save window.
        /// </summary>
        private void SaveWindow()
        {
            switch (this.WindowState)
            {
                case FormWindowState.Normal:
                case FormWindowState.Maximized:
                    Settings.Default.WindowState = this.WindowState;
                    break;
                default:
                    // A minimized state is never saved, so the next start does not open minimized.
                    Settings.Default.WindowState = FormWindowState.Normal;
                    break;
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// The is visible on any screen.
        /// </summary>
        /// <param name="rect">
        /// The rect.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        private bool IsVisibleOnAnyScreen(Rectangle rect)
        {
            foreach (var screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.IntersectsWith(rect))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The track window state.
        /// </summary>
        private void TrackWindowState()
        {
            // During construction a minimized state is turned into maximized, so the form never
            // starts hidden in the taskbar.
            if (!this._windowInitialized)
            {
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.WindowState = FormWindowState.Maximized;
                }
                return;
            }

            switch (this.WindowState)
            {
                // Bounds are recorded only in the Normal state. Maximized or minimized bounds
                // would replace the size the user set.
                case FormWindowState.Normal:
                    Settings.Default.WindowPosition = this.DesktopBounds;
                    break;
            }
        }

        /// <summary>
        /// The status message received.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        private void StatusMessageReceived(EventMessage message)
        {
            // The message is expected under the key "message".
            this.SetStatusMessage(message.GetValue<string>("message"));
        }

        /// <summary>
        /// The connection selected.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        private void ConnectionSelected(EventMessage message)
        {
            // The connection id is expected under the key "connection". The connection runs
            // synchronously on the publishing thread.
            var connectionId = message.GetValue<int>("connection");
            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            this.SetConnection(connectionId, currentCulture);
        }

        /// <summary>
        /// The set long running task.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        private void SetLongRunningTask(EventMessage message)
        {
            var disable = message.GetValue<bool>("disable");
            this.SetApplicationStatus(disable);
        }

        /// <summary>
        /// The set reading.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        private void SetReading(EventMessage message)
        {
            var reading = message.GetValue<bool>("reading");
            this.SetApplicationReading(reading);
        }

        /// <summary>
        /// Sets the status message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void SetStatusMessage(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetStatusMessageDelegate(this.SetStatusMessage), new object[] { message });
                return;
            }

            // The status text is prefixed with the localized "Status: " label.
            this.currentStatusLabel.Text = Resources.Common_Status + @": " + message;
            // DoEvents repaints the status bar at once, because the UI thread may be blocked by
            // the caller.
            Application.DoEvents();
        }

        /// <summary>
        /// Sets the application status.
        /// </summary>
        /// <param name="disable">
        /// if set to <c>true</c> [disable].
        /// </param>
        public void SetApplicationStatus(bool disable)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetApplicationStatusDelegate(this.SetApplicationStatus), new object[] { disable });
                return;
            }

            this.toolStripProgressBar.Visible = disable;
            Application.DoEvents();

            // All toolbar and menu controls are disabled together during a long task, so no second
            // connection attempt can start meanwhile.
            this.mainMenu.Enabled = !disable;
            this.mainPanel.Enabled = !disable;
            this.lblConnections.Enabled = !disable;
            this.comboBoxConnections.Enabled = !disable;
            this.btnReconnect.Enabled = !disable;
            this.btnNewConnection.Enabled = !disable;
            this.btnEditConnection.Enabled = !disable;
            this.btnDeleteConnection.Enabled = !disable;
            this.btnConnect.Enabled = !disable;

            // Disable Connection
            if (this.comboBoxConnections.Items.Count == 0)
            {
                this.comboBoxConnections.Enabled = false;
                this.btnNewConnection.Enabled = false;
                this.btnReconnect.Enabled = false;
                this.btnEditConnection.Enabled = false;
                this.btnDeleteConnection.Enabled = false;
                this.btnConnect.Enabled = false;
            }

            Application.DoEvents();
        }

        /// <summary>
        /// The set application reading.
        /// </summary>
        /// <param name="reading">
        /// The reading.
        /// </param>
        public void SetApplicationReading(bool reading)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetApplicationReadingDelegate(this.SetApplicationReading), new object[] { reading });
                return;
            }

            this.toolStripProgressBar.Visible = reading;
            Application.DoEvents();
            this.mainMenu.Enabled = !reading;
            // While reading, the whole toolbar is locked, language included.
            this.mainToolStrip.Enabled = !reading;
            Application.DoEvents();
        }

        /// <summary>
        /// Sets the connected state.
        /// </summary>
        /// <param name="enabled">
        /// if set to <c>true</c> [enabled].
        /// </param>
        private void SetConnectedState(bool enabled)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetConnectedStateDelegate(this.SetConnectedState), new object[] { enabled });
                return;
            }

            if (enabled)
            {
                this.connectedLabel.Image = Resources.connected;
            }
            else
            {
                this.connectedLabel.Image = Resources.notconnected;
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Sets the view.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        private void SetView(int type)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetViewDelegate(this.SetView), new object[] { type });
                return;
            }

            // The old view is deactivated and disposed before a new one is made, so only one view
            // is ever active and its handles are freed.
            if (this.contentPanel.Controls.Count > 0)
            {
                var view = this.contentPanel.Controls[0] as IView;
                if (view != null)
                {
                    view.Deactivate();
                }
                (view as UserControl).Dispose();
            }

            // The panel holds at most one control, and the other methods read it as Controls[0].
            this.contentPanel.Controls.Clear();
            IView newView;
            switch (type)
            {
                case 1:
                    newView = this._kernel.Get<UcStandard>();
                    break;
                case 2:
                    newView = this._kernel.Get<UcTech>();
                    break;
                case -2:
                    newView = this._kernel.Get<UcFirstConnection>();
                    break;
                default:
                    newView = this._kernel.Get<UcStart>();
                    break;
            }

            // Activate runs before the view is added to the panel, so it is ready before it is
            // first shown.
            newView.Activate();
            (newView as UserControl).Dock = DockStyle.Fill;
            this.contentPanel.Controls.Add(newView as UserControl);
        }

        /// <summary>
        /// The btn connect_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.AppStarting;
                // The URL opens in the default browser through the shell. Any failure shows an
                // error dialog instead of an exception.
                Process.Start(this.CurrentConnection.BaseUrl);
            }
            catch (Exception)
            {
                MessageBox.Show(Resources.Err_OpenTheramonServerFailed, Resources.Err_Dialog_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The btn reconnect_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnReconnect_Click(object sender, EventArgs e)
        {
            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            Application.DoEvents();
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Task.Factory.StartNew(() => this.SetConnection(this.CurrentConnection.Id, currentCulture))
                .ContinueWith(t => { this.SetStatusMessage(t.Exception.GetBaseException().Message); this.SetApplicationStatus(false); }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, scheduler);
            Application.DoEvents();
        }

        /// <summary>
        /// The btn new connection_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnNewConnection_Click(object sender, EventArgs e)
        {
            var editConnection = this._kernel.Get<FrmNewConnection>();
            if (editConnection.ShowDialog() == DialogResult.OK)
            {
                var currentCulture = Thread.CurrentThread.CurrentUICulture;
                this.SetConnection(editConnection.NewConnectionId, currentCulture);
            }
        }

        /// <summary>
        /// The btn edit connection_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnEditConnection_Click(object sender, EventArgs e)
        {
            // The edit form receives the current id through a Ninject constructor argument named
            // "id". The parameter name must match FrmEditConnection's constructor.
            var editConnection = this._kernel.Get<FrmEditConnection>(new ConstructorArgument("id", this.CurrentConnection.Id));
            if (editConnection.ShowDialog() == DialogResult.OK)
            {
                var culture = Thread.CurrentThread.CurrentUICulture;
                // Reconnecting after an edit picks up a changed URL or code at once.
                this.SetConnection(this.CurrentConnection.Id, culture);
            }
        }

        /// <summary>
        /// The combo box connections_ selected index changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void comboBoxConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this._ignoreConnectionChanged)
            {
                var currentUiCulture = Thread.CurrentThread.CurrentUICulture;
                Connection selectedConnection = (Connection)this.comboBoxConnections.SelectedItem;
                this.SetConnection(selectedConnection.Id, currentUiCulture);
            }
        }

        /// <summary>
        /// The btn delete connection_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnDeleteConnection_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Resources.FrmMain_DeleteConnection, Resources.FrmMain_DeleteConnection_Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                var connection = DbManager.Instance.Database.Connections.FirstOrDefault(c => c.Id == this.CurrentConnection.Id);
                if (connection != null)
                {
                    // The removal is saved before anything else, so a failure while reconnecting
                    // does not bring the deleted entry back.
                    DbManager.Instance.Database.Connections.Remove(connection);
                    DbManager.Instance.Save();
                    this.CurrentConnection = null;
                    this.SetConnectedState(false);
                    // The reader is stopped because it belongs to the deleted server.
                    this._dataTerminalService.StopReader();

                    // Connect to last connection
                    if (DbManager.Instance.Database.Connections.Count >0)
                    {
                        // After a delete the first remaining connection in list order is opened,
                        // not the most recent one.
                        var lastConnection = DbManager.Instance.Database.Connections.First().Id;
                        var culture = Thread.CurrentThread.CurrentUICulture;
                        this.SetConnection(lastConnection, culture);
                    }
                    else
                    {
                        // With no connections left the list is cleared and the first-connection
                        // view is shown.
                        this.RefreshConnections();
                        this.SetView(-2);
                    }
                }
            }
        }

        /// <summary>
        /// The mnu file exit_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void mnuFileExit_Click(object sender, EventArgs e)
        {
            this.Close();
            // Close runs OnClosed first, so the window state is saved and the services stop before
            // the message loop ends.
            Application.Exit();
        }

        /// <summary>
        /// The mnu about_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            var about = this._kernel.Get<FrmAbout>();
            about.ShowDialog();
        }

        /// <summary>
        /// The mnu settings_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void mnuSettings_Click(object sender, EventArgs e)
        {
            var settingsForm = this._kernel.Get<FrmSettings>();
            if (settingsForm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var speed = settingsForm.SpeedValue;
                    // The interval is saved and sent to the reader only when it actually changed,
                    // so confirming the dialog without changes does nothing.
                    if (speed != Settings.Default.ReaderInterval)
                    {
                        Settings.Default.ReaderInterval = speed;
                        Settings.Default.Save();
                        this._dataTerminalService.SetIntervall(speed);
                    }
                }
                catch
                {
                    // ignore
                }
            }
        }

        #endregion

        /// <summary>
        /// The refresh connections delegate.
        /// </summary>
        private delegate void RefreshConnectionsDelegate();

        /// <summary>
        /// The set status message delegate.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        private delegate void SetStatusMessageDelegate(string message);

        /// <summary>
        /// The set application reading delegate.
        /// </summary>
        /// <param name="reading">
        /// The reading.
        /// </param>
        private delegate void SetApplicationReadingDelegate(bool reading);

        /// <summary>
        /// The set application status delegate.
        /// </summary>
        /// <param name="disable">
        /// The disable.
        /// </param>
        private delegate void SetApplicationStatusDelegate(bool disable);

        private delegate void SetConnectedStateDelegate(bool enabled);

        /// <summary>
        /// The SetView delegate.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        private delegate void SetViewDelegate(int type);
    }
}
