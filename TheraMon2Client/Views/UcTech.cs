/*
 * Runs the technician screen of a chip reader terminal, where a chip is registered, tested,
 * serviced or manually activated, by reacting to events from the reader service and calling a
 * server service. The reader events (field force, chip and reader presence, word read,
 * write-and-lock, activation, data read) update cached chip state and the shared _step field.
 * Button clicks set _step and start a reader operation, and the matching result event continues or
 * ends the workflow. Every path ends in ResetChip, which returns the view to LookForChip. UI
 * updates are marshalled to the UI thread with Invoke. Reader handlers are attached only between
 * Activate and Deactivate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Ionic.Zip;
using Ninject;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;
using TheraMon2Client.DataTerminal;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.EventAggregator;
using TheraMon2Client.Helper;
using TheraMon2Client.Infrastructure;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    public partial class UcTech : UserControl, IView
    {
        /// <summary>
        /// Reader-side service. Every chip read, write, lock and activation in this view goes
        /// through it, and its events drive the handlers below.
        /// </summary>
        private readonly IDataTerminalService _dataTerminalService;
        /// <summary>
        /// Server-side service, used for registration and test status, chip records, server time,
        /// uploads, analysis and the OEM, tenant and customer ids.
        /// </summary>
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Container used by ShowRegisterChip to create the time/category and patient dialogs on
        /// demand.
        /// </summary>
        private readonly IKernel _kernel;

        /// <summary>
        /// Last field force received, truncated to an int by FieldForceChanged. Its band decides
        /// the command text and whether any button can be offered.
        /// </summary>
        private int _iForceValue = 0;
        private int _currentForce = 0;

        /// <summary>
        /// The workflow stage in progress. Result handlers compare it with the operation they
        /// belong to, so an event from an abandoned operation is ignored once ResetChip has put it
        /// back to LookForChip.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Test date returned by the server analysis, kept as UTC ticks before it is written to the
        /// chip.
        /// </summary>
        private DateTime _testDate;
        /// <summary>
        /// Server time taken when registration starts. It is sent to CreateChip and written to the
        /// chip as ticks.
        /// </summary>
        private DateTime _activationDate;
        /// <summary>
        /// Server time taken when Test is pressed. SaveTestData uses it as the anchor for
        /// measurement timestamps. ResetChip sets it to MinValue.
        /// </summary>
        private DateTime _currentSystemDate;

        /// <summary>
        /// Category picked in the registration dialog. Its 16 bytes are written to chip word 8.
        /// </summary>
        private Guid _categoryId = Guid.Empty;
        /// <summary>
        /// Cached server answer for the chip now in the field. While it is false, FieldForceChanged
        /// offers only Register.
        /// </summary>
        private bool _chipRegistered = false;
        /// <summary>
        /// Set after the first IsChipRegistered call for a chip, so repeated force events do not
        /// query the server again. ResetChip clears it.
        /// </summary>
        private bool _chipRegisteredQueryDone = false;
        /// <summary>
        /// The same once-per-chip guard for IsChipTested.
        /// </summary>
        private bool _chipTestedQueryDone = false;
        /// <summary>
        /// True while a test or service read runs. Each enable/show button method returns early
        /// while it is set.
        /// </summary>
        private bool _isReading;
        /// <summary>
        /// Reader state last shown. TranslateView reads it to pick the status text again after a
        /// language change.
        /// </summary>
        private bool _readerConnected;
        /// <summary>
        /// Server record created by CreateChip during registration. OnActivated uses its serial in
        /// the success message and deletes it again if activation fails.
        /// </summary>
        private Chip _chipToRegister;
        /// <summary>
        /// Cached IsChipTested answer. It selects Test when false and Service when true.
        /// </summary>
        private bool _chipTested;
        /// <summary>
        /// Technician id parsed from the server's customer id. Its 16 bytes are written to chip
        /// word 7.
        /// </summary>
        private Guid _techId = Guid.Empty;

        /// <summary>
        /// Chip data delivered with the last chip-present event. Its SamplingActivated flag decides
        /// between Activate and Test/Service.
        /// </summary>
        private ReaderDataChipInfo _chipInfo = null;

        /// <summary>
        /// Workflow stages. Only LookForChip allows FieldForceChanged to offer buttons; the others
        /// mark which operation a result event belongs to.
        /// </summary>
        enum Step
        {
            RegisterChip,
            LookForChip,
            TestChip,
            ServiceChip,
            ManualActivation
        };

        /// <summary>
        /// Serial of the chip in the field, empty when none. It keys every server call and the
        /// upload file names.
        /// </summary>
        private string _currentChipId = "";

        /// <summary>
        /// Dependencies are injected. Reader event handlers are not attached here but in Activate.
        /// </summary>
        public UcTech(IDataTerminalService dataTerminalService, ICommunicationService communicationService, IKernel kernel)
        {
            _dataTerminalService = dataTerminalService;
            _communicationService = communicationService;
            _kernel = kernel;

            // Controls must exist before TranslateView assigns their texts.
            InitializeComponent();
            TranslateView();

            // Starting state matches what ResetChip produces, except that the constructor does not
            // lock the other buttons.
            _step = Step.LookForChip;

            _currentChipId = "";
            _chipRegistered = false;
            _currentForce = 0;
            _chipTested = false;
            _chipInfo = null;

            // Activate starts disabled and hidden. FieldForceChanged shows it only for a
            // registered chip whose sampling is off.
            EnableActivateButton(false);
            ShowActivateButton(false);

            // When the reader is already running no presence event will come, so the connected
            // state is shown directly.
            if (!_dataTerminalService.IsReaderRunning())
            {
                _dataTerminalService.StartReader();
            }
            else
            {
                ReaderConnected(true);
            }

            // ChangeLanguage re-runs TranslateView when the language changes elsewhere in the
            // application.
            this.Subscribe(MessageType.LanguageChanged, ChangeLanguage);
        }

        /// <summary>
        /// Reapplies the resource texts for the current culture to the buttons and the reader
        /// status label.
        /// </summary>
        private void TranslateView()
        {
            btnRegister.Text = Resources.UcTech_Btn_Register;
            btnStart.Text = Resources.UcTech_Btn_Test;
            btnService.Text = Resources.UcTech_Btn_Service;
            btnActivate.Text = Resources.UcTech_Btn_Activate;

            // Chooses the status text by the reader state last shown.
            if (!_readerConnected)
            {
                lblReaderStatus.Text = Resources.Terminal_NotConnected;
            }
            else
            {
                lblReaderStatus.Text = Resources.Terminal_Connected;
            }
        }

        /// <summary>
        /// Event aggregator callback. The message content is not used.
        /// </summary>
        private void ChangeLanguage(EventMessage message)
        {
            TranslateView();
        }

        /// <summary>
        /// Reader presence handler. When the reader is lost, the chip workflow is abandoned and the
        /// reading lock is dropped.
        /// </summary>
        private void _dataTerminalService_OnReaderPresentChanged(object sender, ReaderPresentEventArgs e)
        {
            if (!e.ReaderIsPresent)
            {
                // Clears the chip state first, so stale ids or server answers cannot be reused
                // when the reader comes back.
                ResetChip();
                SetIsReading(false);
                ReaderConnected(false);
                return;
            }

            // ReaderIsPresent is always true here, so this shows the connected state.
            ReaderConnected(e.ReaderIsPresent);
        }

        /// <summary>
        /// Chip presence handler. It only caches the chip's id and info; buttons are chosen later
        /// by FieldForceChanged.
        /// </summary>
        private void _dataTerminalService_OnChipPresentChanged(object sender, ChipPresentEventArgs e)
        {
            // An empty id means the chip was removed. A different id means another chip arrived.
            // Both cases clear the cached server answers before the new id is stored.
            if (e.ChipId == "")
            {
                ResetChip();
            }

            if (e.ChipId != "" && _currentChipId != e.ChipId)
            {
                ResetChip();
            }

            // Stored even when empty. ChipConnected then shows the not-recognized text instead of
            // a serial.
            _currentChipId = e.ChipId;
            _chipInfo = e.ChipInfo;

            // Updates the chip label through Invoke, because reader events can arrive off the UI
            // thread.
            ChipConnected(_currentChipId);
        }

        /// <summary>
        /// Reader progress handler, called during ReadData. The percentage feeds the progress bar
        /// and the status label.
        /// </summary>
        private void _dataTerminalService_OnReaderDataStatusChanged(object sender, ReaderDataStatusEventArgs e)
        {
            // Progress rounded to two decimals as a percentage, for example 37 of 120 gives 0.31,
            // which is 31. A Max of zero throws DivideByZeroException.
            int iValue = (int)(Decimal.Round(Decimal.Divide(e.Current, e.Max), 2) * 100);

            // SetStatus writes straight to the progress bar, so values outside its range throw.
            SetStatus(iValue);
        }

        /// <summary>
        /// Runs on every field-force update. It sets the gauge, the command text and, at 60 or
        /// more, which single action button is offered.
        /// </summary>
        private void _dataTerminalService_FieldForceChanged(object sender, FieldForceChangedEventArgs e)
        {
            // The cast truncates, for example 89.9 becomes 89 and falls in the not-perfect band
            // below 90.
            _iForceValue = (int)e.Force;
            SetFieldForce(_iForceValue);

            // Zero field force means no braces are in the field: the chip label is cleared and the
            // screen goes back to LookForChip.
            if (_iForceValue == 0)
            {
                // Only the label changes here. The chip id is cleared in the next block.
                ChipConnected("");
            }

            // A partial reset: the id, the registered flag and the step are cleared, but the query
            // guards and _chipInfo stay until ResetChip runs.
            if (_iForceValue == 0)
            {
                SetCommandText(Resources.Terminal_LoadBraces, _iForceValue);
                LockAllButtons();
                _currentChipId = "";
                _chipRegistered = false;
                _step = Step.LookForChip;
            }

            // Below 60, both bands give the same text and lock all buttons. Only SetCommandText's
            // colors differ, red under 25 and orange from 25.
            if (_iForceValue > 0 && _iForceValue < 25)
            {
                SetCommandText(Resources.Terminal_CheckBracesPosition, _iForceValue);
                LockAllButtons();
            }

            if (_iForceValue >= 25 && _iForceValue < 60)
            {
                SetCommandText(Resources.Terminal_CheckBracesPosition, _iForceValue);
                LockAllButtons();
            }

            // From 60 a chip is close enough to the antenna for an action. The text switches to
            // the positioned version at 90.
            if (_iForceValue >= 60)
            {
                if (_iForceValue < 90)
                {
                    SetCommandText(Resources.Terminal_BracesPositionNotPerfect_Tech, _iForceValue);
                }
                else
                {
                    SetCommandText(Resources.Terminal_BracesPositioned_Tech, _iForceValue);
                }

                // Buttons are chosen only while the reader is idle and the chip's id is known. The
                // server queries run once per chip, guarded by the QueryDone flags, because this
                // handler fires on every force update. Order: not registered, then Register;
                // registered but not sampling, then Activate; sampling and untested, then Test;
                // otherwise Service.
                if (_step == Step.LookForChip && !string.IsNullOrWhiteSpace(_currentChipId))
                {
                    if (!_chipRegisteredQueryDone && !string.IsNullOrWhiteSpace(_currentChipId))
                    {
                        // Blocking server call on the event's thread. It runs only the first time
                        // a positioned chip is seen.
                        _chipRegistered = _communicationService.IsChipRegistered(_currentChipId);
                        _chipRegisteredQueryDone = true;
                    }

                    // Each branch enables one button and returns, so the buttons enabled earlier
                    // stay as they were.
                    if (!_chipRegistered)
                    {
                        EnableRegisterButton(true);
                        return;
                    }

                    // Assumes chip info arrived with the chip-present event. It is null after
                    // ResetChip until the next such event.
                    if (_chipInfo.SamplingActivated)
                    {
                        if (!_chipTestedQueryDone && !string.IsNullOrWhiteSpace(_currentChipId))
                        {
                            _chipTested = _communicationService.IsChipTested(_currentChipId);
                            _chipTestedQueryDone = true;
                        }

                        if (!_chipTested)
                        {
                            EnableStartButton(true);
                            return;
                        }

                        EnableServiceButton(true);
                        return;
                    }

                    // Reached for a registered chip that does not sample yet. It needs manual
                    // activation before it can be tested.
                    EnableActivateButton(true);
                    ShowActivateButton(true);
                }
            }
        }

        /// <summary>
        /// Word read handler. Only a successful CheckOEM read during RegisterChip is handled; a
        /// failed read of any type in any step resets the chip.
        /// </summary>
        private void _dataTerminalService_OnWordRead(object sender, WordReadEventArgs e)
        {
            if (!e.HasError)
            {
                if (_step == Step.RegisterChip)
                {
                    if (e.Type == "CheckOEM")
                    {
                        try
                        {
                            // The word read at address 5 is taken as a 16-byte Guid. A wrong
                            // length throws and lands in the catch as "not readable".
                            var readChipGuid = new Guid(e.Result.ToArray());
                            // The server OEM id comes back as a string. Both the equality test and
                            // the later Guid.Parse depend on its format.
                            var oemGuid = _communicationService.GetOemId();

                            // The Guid's string form is compared with the server string, so both
                            // must be in the same format and letter case to match.
                            if (readChipGuid.ToString() == oemGuid) // chip belongs to actual oem
                            {
                                ShowRegisterChip(_currentChipId);
                            }
                            else if (!string.IsNullOrWhiteSpace(oemGuid) && Guid.Parse(oemGuid) != Guid.Empty && readChipGuid == Guid.Empty)
                            {
                                //write actual oem guid into chip
                                var oem = Guid.Parse(oemGuid);
                                // ToByteArray gives the same byte order that new Guid(byte[])
                                // reads, so the value written here reads back as the same Guid.
                                List<byte> writeOemList = new List<byte>(oem.ToByteArray());
                                // Word 5 is written and locked. Success continues in
                                // OnWordWrittenAndLocked under "SetOEM", which opens the
                                // registration dialog.
                                _dataTerminalService.WriteAndLockWord(writeOemList, "SetOEM", 5);
                            }
                            else
                            {
                                // A chip that carries another OEM, or whose server OEM is blank,
                                // is refused. The reader then goes back to searching.
                                ResetChip();
                                _dataTerminalService.LookForChip();
                                ShowError(Resources.Err_OEM_Wrong);
                            }
                        }
                        catch
                        {
                            ResetChip();
                            _dataTerminalService.LookForChip();
                            ShowError(Resources.Err_OEM_NotReadable);
                        }
                    }
                }
            }
            else
            {
                // Any read error ends the operation, whatever its type or step.
                ResetChip();
                _dataTerminalService.LookForChip();
                ShowError(Resources.Err_Read_General);
            }
        }

        /// <summary>
        /// Success is ignored because every write in this view uses WriteAndLockWord; only an error
        /// is handled.
        /// </summary>
        private void _dataTerminalService_OnWordWritten(object sender, WordWrittenEventArgs e)
        {
            if (!e.HasError)
            {
                return;
            }
            
            // Unlike the write-and-lock error path, ResetChip is not called here, so the chip id
            // and the cached server answers are kept.
            LockAllButtons();
            _step = Step.LookForChip;
            _dataTerminalService.LookForChip();
            ShowError(Resources.Err_Write_General);
        }

        /// <summary>
        /// Write-and-lock handler. It drives both the registration chain and the end of a test;
        /// each branch checks both the write type and _step.
        /// </summary>
        private void _dataTerminalService_OnWordWrittenAndLocked(object sender, WordWrittenEventArgs e)
        {
            // Several ifs follow rather than else-ifs. Each matches a different Type, so only one
            // runs per event.
            if (!e.HasError)
            {
                // Reached only when a blank OEM word was written during CheckOEM; registration
                // then continues exactly as for a chip that already carries this OEM.
                if (e.Type == "SetOEM" && _step == Step.RegisterChip)
                {
                    ShowRegisterChip(_currentChipId);
                }

                // Registration is a chain of write-and-lock steps, each started by the success
                // event of the one before: SetOEM (only on a blank chip), then SetTech,
                // SetCategory, SetActivationDate, and finally ActivateChip. Each link also checks
                // _step, so a reset in between stops the chain.
                if (e.Type == "SetTech" && _step == Step.RegisterChip)
                {
                    //technician has been saved, then save date of category
                    List<byte> writeCategory = new List<byte>(_categoryId.ToByteArray());
                    // Category Guid bytes go to word 8. Success continues in the SetCategory
                    // branch below.
                    _dataTerminalService.WriteAndLockWord(writeCategory, "SetCategory", 8);
                }

                if (e.Type == "SetCategory" && _step == Step.RegisterChip)
                {
                    //category has been saved, then save date of activation
                    var activationDateTicks = _activationDate.Ticks;
                    var writeData = new List<byte>(BitConverter.GetBytes(activationDateTicks));
                    // The activation-date word is 16 bytes: 8 bytes of little-endian ticks padded
                    // with 8 zero bytes, the same layout as the test-date word.
                    writeData.AddRange(new List<byte>() { 0, 0, 0, 0, 0, 0, 0, 0 });
                    // The activation-date word is 6. Success continues in the SetActivationDate
                    // branch below.
                    _dataTerminalService.WriteAndLockWord(writeData, "SetActivationDate", 6);
                }

                // Last write of the registration chain. Its success triggers chip activation,
                // which ends in OnActivated under RegisterChip.
                if (e.Type == "SetActivationDate" && _step == Step.RegisterChip)
                {
                    // start activation process
                    _dataTerminalService.ActivateChip();
                }

                // Last step of a test. The analysed test date is already on the chip, so the
                // server is told and the test report is opened.
                if (e.Type == "SetTestDate" && _step == Step.TestChip)
                {
                    // update test date count on server data
                    _communicationService.ConfirmFirstPointerSet(_currentChipId);

                    //call test report url
                    var chip = _communicationService.GetChipBySerial(_currentChipId);
                    if (chip != null)
                    {
                        try
                        {
                            // Tenant id is added to the URL. An exception from this call or from
                            // the code below shows the error box.
                            var tenantId = _communicationService.GetTenantId();
                            //Maximize propability that the report will be opened now
                            Cursor.Current = Cursors.AppStarting;
                            // A ParentForm that is null or not an FrmMain throws here, and the
                            // catch below reports it as a failed server open.
                            var url = ((FrmMain)ParentForm).CurrentConnection.BaseUrl;
                            // Chip id, time zone id and tenant id are URL-encoded; the language
                            // setting is added as it stands.
                            url +=
                                "/Report/GetTestReportClient?chipId=" + UrlHelper.Encode(chip.Id.ToString()) +
                                "&iso2=" + Settings.Default.Languange +
                                "&zone=" + UrlHelper.Encode(TimeZoneInfo.Local.Id) +
                                "&t=" + UrlHelper.Encode(tenantId);

                            // Process.Start with a URL opens it with the system's default handler,
                            // normally the browser.
                            Process.Start(url);
                            // The success message appears only after the report was launched. A
                            // launch failure shows the error box instead.
                            ShowMessage(Resources.Chip_Test_Success);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(Resources.Err_OpenTheramonServerFailed, Resources.Err_Dialog_Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;
                        }
                    }
                    else
                    {
                        ShowError(Resources.Err_Chip_NotUpdated);
                    }

                    // Test ends the same way whether or not the report opened: state cleared and
                    // the reader searching again.
                    ResetChip();
                    _dataTerminalService.LookForChip();
                    return;
                }
            }
            else
            {
                // Any failed write-and-lock ends the workflow. Nothing created on the server is
                // undone here.
                ResetChip();
                _dataTerminalService.LookForChip();
                ShowError(Resources.Err_Write_General);
            }
        }

        /// <summary>
        /// Lock handler. Success needs no action; an error abandons the step.
        /// </summary>
        private void _dataTerminalService_OnLocked(object sender, LockedEventArgs e)
        {
            if (!e.HasError)
            {
                return;
            }

            // Like OnWordWritten, only buttons and step are reset; the cached chip fields remain.
            LockAllButtons();
            _step = Step.LookForChip;
            _dataTerminalService.LookForChip();
            ShowError(Resources.Err_Lock_General);
        }

        /// <summary>
        /// Activation result handler for both the registration chain and the Activate button.
        /// </summary>
        private void _dataTerminalService_OnActivated(object sender, ActivatedEventArgs e)
        {
            if (!e.HasError)
            {
                // These two step checks are not exclusive. After a registration ResetChip sets
                // _step to LookForChip, so the manual-activation block cannot also run.
                if (_step == Step.RegisterChip)
                {
                    // _chipToRegister is set by ShowRegisterChip before the chain starts, so here
                    // it is normally present.
                    if (_chipToRegister != null)
                    {
                        ShowMessage(string.Format(Resources.Chip_Registered, _chipToRegister.Serial));
                    }
                    else
                    {
                        ShowError(Resources.Err_ChipNotCreated);
                    }

                    ResetChip();
                    _dataTerminalService.LookForChip();
                }

                // Manual activation only reports success. The chip record already exists on the
                // server.
                if (_step == Step.ManualActivation)
                {
                    ShowMessage(string.Format(Resources.Chip_ManuallyActivated, _currentChipId));
                    ResetChip();
                    _dataTerminalService.LookForChip();
                    return;
                }
            }
            else
            {
                // On a failed activation a record created during registration is deleted. Manual
                // activation never deletes anything, because that chip was already registered.
                bool deleted = false;
                // Only a registration deletes its fresh server record. With _chipToRegister null
                // there is nothing to delete and the plain error is shown.
                if (_chipToRegister != null)
                {
                    if (_step != Step.ManualActivation)
                    {
                        deleted = _communicationService.DeleteChip(_chipToRegister.Serial, true);
                    }
                }
                // Reset happens before the message boxes, so the view is idle while the user reads
                // the error.
                ResetChip();
                _dataTerminalService.LookForChip();

                // The message tells the user whether the server record was removed.
                if (!deleted)
                {
                    ShowError(Resources.Err_Activate_General);
                    return;
                }

                ShowError(Resources.Err_Activate_General_Deleted);
            }
        }

        /// <summary>
        /// Reader error handler. It leaves reading mode, zeroes progress, resets the chip and
        /// restarts the search.
        /// </summary>
        private void _dataTerminalService_OnReaderError(object sender, ReaderErrorEventArgs e)
        {
            _currentChipId = "";
            _chipRegistered = false;
            _chipToRegister = null;

            // Hides the progress controls and tells the rest of the application that reading
            // stopped.
            SetReadingMode(false);
            // Clears the reading lock before ResetChip so that its LockAllButtons call is not
            // ignored.
            SetIsReading(false);
            SetStatus(0);
            ResetChip();
            _dataTerminalService.LookForChip();
            // The reader's own information text is shown as it stands.
            ShowMessage(e.Information);
        }

        /// <summary>
        /// Handler for completed data reads. Only TestChip and ServiceChip use the data; in any
        /// other step it is ignored.
        /// </summary>
        private void _dataTerminalService_OnReaderDataChanged(object sender, ReaderDataEventArgs e)
        {
            // User memory is saved before the measurements in both branches, so it is stored even
            // if the test upload fails.
            if (_step == Step.TestChip)
            {
                //save user memory items
                if (e.UserMemoryItems.Count > 0)
                {
                    SaveUserMemoryData(e.UserMemoryItems);
                }

                SaveTestData(e);
            }

            // Service reads are checked but not uploaded, see ServiceTestData.
            if (_step == Step.ServiceChip)
            {
                //save user memory items
                if (e.UserMemoryItems.Count > 0)
                {
                    SaveUserMemoryData(e.UserMemoryItems);
                }

                ServiceTestData(e);
            }
        }

        private void _dataTerminalService_OnMemoryDumpChanged(object sender, MemoryDumpEventArgs e)
        {

        }

        /// <summary>
        /// Test pipeline after a read: log chip info, timestamp the measurements, save and upload
        /// them, ask the server to analyse, then write the returned test date to chip word 9.
        /// </summary>
        private void SaveTestData(ReaderDataEventArgs readerDataEventArgs)
        {
            try
            {
                // Copies every reader chip-info field into the server log model. Any exception
                // here is swallowed, so a logging failure never stops the test.
                var logData = new ChipLogInfo()
                {
                    LastReadingSuccess = readerDataEventArgs.ReaderDataChipInfo.LastReadingSuccess,
                    Number = readerDataEventArgs.ReaderDataChipInfo.Number,
                    PointerLowerOriginal = readerDataEventArgs.ReaderDataChipInfo.PointerLowerOriginal,
                    PointerUpperOriginal = readerDataEventArgs.ReaderDataChipInfo.PointerUpperOriginal,
                    PointerCurrent = readerDataEventArgs.ReaderDataChipInfo.PointerCurrent,
                    PointerLower = readerDataEventArgs.ReaderDataChipInfo.PointerLower,
                    PointerMismatch = readerDataEventArgs.ReaderDataChipInfo.PointerMismatch,
                    PointerOverflow = readerDataEventArgs.ReaderDataChipInfo.PointerOverflow,
                    PointerUpper = readerDataEventArgs.ReaderDataChipInfo.PointerUpper,
                    PointerUsed = readerDataEventArgs.ReaderDataChipInfo.PointerUsed,
                    SamplingActivated = readerDataEventArgs.ReaderDataChipInfo.SamplingActivated,
                    TemperatureIncrease = readerDataEventArgs.ReaderDataChipInfo.TemperatureIncrease,
                    TemperatureOffset = readerDataEventArgs.ReaderDataChipInfo.TemperatureOffset,
                    TemperatureVoltageCompensation = readerDataEventArgs.ReaderDataChipInfo.TemperatureVoltageCompensation,
                    UserMemoryItems = readerDataEventArgs.ReaderDataChipInfo.UserMemoryItems,
                    VoltageIncrease = readerDataEventArgs.ReaderDataChipInfo.VoltageIncrease,
                    VoltageOffset = readerDataEventArgs.ReaderDataChipInfo.VoltageOffset,
                    ItemCount = readerDataEventArgs.ReaderDataChipInfo.ItemCount
                };

                // Sent with the serial. This happens before the items are checked, so even an
                // empty read is logged.
                _communicationService.LogChipInfo(_currentChipId, logData);
            }
            catch // don't take care of logging problems
            {
            }

            // An empty measurement list ends the test with an info message and no upload.
            if (readerDataEventArgs.Items.Count > 0)
            {
                // Each temperature item is treated as 15 minutes older than the one before it. The
                // sign is flipped so AddMinutes moves backwards. Voltage items take the current
                // timestamp without moving it, so they share the time of the temperature that
                // follows them.
                int iMinutesToSubtract = 15; //15 Minuten abziehen
                iMinutesToSubtract = iMinutesToSubtract * -1;

                // Reinterprets the server date's ticks as UTC without converting them. Example
                // with three real temperatures, newest first, at 12:00: they get 12:00, 11:45 and
                // 11:30.
                DateTime dtTestResultDate = new DateTime(_currentSystemDate.Ticks, DateTimeKind.Utc);

                // Only the items that survive the -100 filter below are collected here for saving.
                var list = new List<MeasureItemClient>();

                // Reset for each item inside the loop.
                bool bAdd = true;

                // Items are reversed in place so the loop starts from the newest value, anchored
                // at the server time taken when Test was pressed, and walks back in time.
                readerDataEventArgs.Items.Reverse();

                // Reverse changed the caller's list in place, so the event args now hold the items
                // newest first.
                foreach (ReaderMeasureItem measure in readerDataEventArgs.Items)
                {
                    // Each item starts as accepted; only a temperature of -100 clears the flag.
                    bAdd = true;

                    var item = new MeasureItemClient();
                    item.MeasureDate = dtTestResultDate;
                    item.Data = measure.Value;
                    item.IsVoltage = measure.IsVoltage;

                    if (!item.IsVoltage)
                    {
                        item.Data = item.Data;
                    }

                    // -100 marks a temperature sample with no reading. It is dropped from the
                    // upload; only the unused places after the newest sample take no time.
                    if (!measure.IsVoltage && measure.Value == -100)
                    {
                        bAdd = false;
                    }

                    // Worked example at 12:00, newest first: -100, -100, 20.1, 20.3. Each leading
                    // -100 adds 15 minutes and the later step takes them away, so 20.1 gets 12:00
                    // and 20.3 gets 11:45. With 20.1, -100, 20.3 the gap keeps its slot, so 20.3
                    // gets 11:30.
                    if (bAdd)
                    {
                        list.Add(item);
                    }
                    else
                    {
                        // Before the newest real value this cancels the decrement applied further
                        // down, so an unused place uses up no time slot; between real values a
                        // missed sample keeps its slot.
                        if (!list.Exists(i => !i.IsVoltage))
                            dtTestResultDate = dtTestResultDate.AddMinutes(-iMinutesToSubtract);
                        // A dropped item still gets a date, but it is not in the list, so the date
                        // is never saved.
                        item.MeasureDate = dtTestResultDate;
                    }

                    // Only temperatures move the clock back. A voltage keeps the time of the next
                    // older temperature.
                    if (!item.IsVoltage)
                    {
                        dtTestResultDate = dtTestResultDate.AddMinutes(iMinutesToSubtract);
                    }
                }

                // Any exception while saving, uploading, analysing or starting the write leads to
                // the Err_Save path.
                try
                {                    
                    // The upload file is created before the data is saved, even when no data gets
                    // saved, so that every test attempt leaves a log file.
                    IoHelper.CreateUploadFile(_currentChipId); //create an upload file in any case - for logging purposes
                    // The filtered list is stored under the chip serial. GetUploadFileName then
                    // returns the path that is uploaded.
                    IoHelper.Save(_currentChipId, list);
                    var fileupload = IoHelper.GetUploadFileName(_currentChipId);
                    // Returns false when the upload fails, which ends the test with Err_Save.
                    if (_communicationService.UploadChipData(_currentChipId, fileupload))
                    {
                        //analyze the chip data for test
                        long testDateTicks = _communicationService.AnalyzeChipDataSetTest(_currentChipId);
                        //-1 indicates failure else level number (1-3)

                        if (testDateTicks != -1)
                        {
                            // Reading mode and the reading lock are cleared before the write
                            // starts, but the buttons are not re-enabled here.
                            SetReadingMode(false);
                            SetIsReading(false);
                            SetStatus(0);

                            //Update Pointer in Stick
                            _testDate = new DateTime(testDateTicks, DateTimeKind.Utc);
                            
                            // The analysis result is a tick count. It is written to the chip in
                            // the same 16-byte layout as the activation date, 8 tick bytes and 8
                            // zeros, and becomes the new test date; its success is handled in
                            // OnWordWrittenAndLocked under "SetTestDate".
                            var ticksBytes = new List<byte>(BitConverter.GetBytes(testDateTicks));
                            ticksBytes.AddRange(new List<byte>() { 0, 0, 0, 0, 0, 0, 0, 0 });
                            // Test date goes to word 9. Success continues in
                            // OnWordWrittenAndLocked under "SetTestDate"; a failure resets there.
                            _dataTerminalService.WriteAndLockWord(ticksBytes, "SetTestDate", 9);
                        }
                        else//show error
                        {
                            // Analysis returned -1. The upload is on the server, but the chip
                            // keeps its old test date.
                            ShowError(Resources.Test_Failed_SaveData);
                            SetReadingMode(false);
                            SetIsReading(false);
                            SetStatus(0);
                            ResetChip();
                        }
                    }
                    else // show error
                    {
                        // Upload failed. Analysis is not attempted.
                        ShowError(Resources.Err_Save);
                        SetReadingMode(false);
                        SetIsReading(false);
                        SetStatus(0);
                        ResetChip();
                    }
                }
                catch
                {
                    //show error
                    ShowError(Resources.Err_Save);
                    // Same clean-up as the other failure paths: progress hidden, lock cleared,
                    // state reset.
                    SetReadingMode(false);
                    SetIsReading(false);
                    SetStatus(0);
                    ResetChip();
                }
            }
            else
            {
                //show no data
                ShowMessage(Resources.Chip_NoDataAvailable);
                // No measurements on the chip. It is reported as information, not as an error.
                SetReadingMode(false);
                SetIsReading(false);
                SetStatus(0);
                ResetChip();
            }
        }

        /// <summary>
        /// Writes the chip's user memory strings into the chip's upload file area. Failures are
        /// swallowed.
        /// </summary>
        private void SaveUserMemoryData(List<string> userMemoryItems)
        {
            try
            {
                // Called again in SaveTestData for the same chip, so creation must be harmless
                // when the file already exists.
                IoHelper.CreateUploadFile(_currentChipId); //create an upload file in any case - for logging purposes
                IoHelper.SaveUserMemory(_currentChipId, userMemoryItems);
            }
            catch // don't care logging issues
            {
            }
        }

        /// <summary>
        /// Service check: it passes when the read returned measurements and the server knows the
        /// chip. Nothing is uploaded or written to the chip.
        /// </summary>
        private void ServiceTestData(ReaderDataEventArgs e)
        {
            if (e.Items.Count > 0)
            {
                // Server lookup by serial. A null result means the chip has no server record.
                var chip = _communicationService.GetChipBySerial(_currentChipId);
                if (chip != null)
                {
                    // Every outcome clears reading mode and resets, so the next chip starts clean.
                    ShowMessage(Resources.Service_Passed);
                    SetReadingMode(false);
                    SetIsReading(false);
                    SetStatus(0);
                    ResetChip();
                }
                else
                {
                    ShowError(Resources.Service_Failed_UnknownChip);
                    SetReadingMode(false);
                    SetIsReading(false);
                    SetStatus(0);
                    ResetChip();
                }
            }
            else
            {
                //show no data
                ShowError(Resources.Service_Failed_NoData);
                // An empty read is a service failure, unlike in SaveTestData, where it is only
                // information.
                SetReadingMode(false);
                SetIsReading(false);
                SetStatus(0);
                ResetChip();
            }
        }

        /// <summary>
        /// Plain field write with no marshalling. It is read by the button methods on the UI
        /// thread.
        /// </summary>
        private void SetIsReading(bool reading)
        {
            _isReading = reading;
        }

        /// <summary>
        /// Each delegate type below lets its method re-invoke itself on the UI thread with the same
        /// arguments.
        /// </summary>
        private delegate void ReaderConnectedDelegate(bool connected);

        /// <summary>
        /// Updates the reader status image and text, and records the state for TranslateView.
        /// </summary>
        private void ReaderConnected(bool connected)
        {
            // Invoke blocks the reader thread until the UI thread has run the call.
            if (InvokeRequired)
            {
                Invoke(new ReaderConnectedDelegate(ReaderConnected), new object[] { connected });
                return;
            }
            // Stored before the label update, so a language change at any time shows the matching
            // text.
            _readerConnected = connected;
            if (connected)
            {
                lblReaderStatus.Image = Resources.reader_connected;
                lblReaderStatus.Text = Resources.Terminal_Connected;
            }
            else
            {
                lblReaderStatus.Image = Resources.reader_disconnected;
                lblReaderStatus.Text = Resources.Terminal_NotConnected;
            }
        }

        private delegate void ChipConnectedDelegate(string serial);

        /// <summary>
        /// Shows the serial, or the not-recognized text for null, empty or whitespace.
        /// </summary>
        private void ChipConnected(string serial)
        {
            if (InvokeRequired)
            {
                Invoke(new ChipConnectedDelegate(ChipConnected), new object[] { serial });
                return;
            }
            if (string.IsNullOrWhiteSpace(serial))
            {
                lblChip.Text = Resources.Chip_NotRecognized;
            }
            else
            {
                lblChip.Text = serial;
            }
        }

        private delegate void SetMousePointerDelegate(Cursor cursor);

        /// <summary>
        /// Sets the wait or default cursor from any thread.
        /// </summary>
        private void SetMousePointer(Cursor cursor)
        {
            if (InvokeRequired)
            {
                Invoke(new SetMousePointerDelegate(SetMousePointer), new object[] { cursor });
                return;
            }
            Cursor.Current = cursor;
        }

        private delegate void ResetChipDelegate();

        /// <summary>
        /// Returns the view to idle: all cached chip data cleared, step LookForChip, cursor
        /// default, progress label hidden, buttons locked.
        /// </summary>
        private void ResetChip()
        {
            // Handlers call it from reader threads, so the whole reset runs on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new ResetChipDelegate(ResetChip));
                return;
            }

            // Clearing the id and the query guards makes the next positioned chip query the server
            // again.
            _currentChipId = "";
            _chipRegistered = false;
            _chipRegisteredQueryDone = false;
            _chipTested = false;
            _chipTestedQueryDone = false;
            _step = Step.LookForChip;
            _chipInfo = null;
            // Registration and test values are cleared, so a later chain step cannot reuse them.
            _activationDate = DateTime.MinValue;
            _testDate = DateTime.MinValue;
            _categoryId = Guid.Empty;
            _techId = Guid.Empty;
            _currentSystemDate = DateTime.MinValue;

            // Without this, a later failed activation could delete the previous chip's record.
            _chipToRegister = null;

            // Resets the wait cursor set by the Test and Service clicks.
            SetMousePointer(Cursors.Default);
            ShowRegisterInProgress(false);
            // Has no effect while _isReading is true, so a caller ending a read must call
            // SetIsReading(false) first.
            LockAllButtons();
        }

        private delegate void LockAllButtonsDelegate();

        /// <summary>
        /// Disables Register, Test, Service and Activate and hides Activate. Each call goes through
        /// the _isReading guard.
        /// </summary>
        private void LockAllButtons()
        {
            if (InvokeRequired)
            {
                Invoke(new LockAllButtonsDelegate(LockAllButtons));
                return;
            }

            EnableRegisterButton(false);
            EnableStartButton(false);
            EnableServiceButton(false);
            EnableActivateButton(false);
            ShowActivateButton(false);
        }

        private delegate void EnableStartButtonDelegate(bool bEnable);

        /// <summary>
        /// Test button state. It is called with true only for a registered, sampling, untested
        /// chip.
        /// </summary>
        public void EnableStartButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new EnableStartButtonDelegate(EnableStartButton), new object[] { bEnable });
                return;
            }

            // While a test or service read runs, every button call is ignored. This includes
            // disable calls, so the buttons keep their state until _isReading is cleared.
            if (_isReading)
            {
                //locked
                return;
            }

            btnStart.Enabled = bEnable;
        }

        private delegate void EnableRegisterButtonDelegate(bool bEnable);

        /// <summary>
        /// Register button state, offered only for a chip the server does not know.
        /// </summary>
        public void EnableRegisterButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new EnableRegisterButtonDelegate(EnableRegisterButton), new object[] { bEnable });
                return;
            }

            if (_isReading)
            {
                //locked
                return;
            }

            btnRegister.Enabled = bEnable;
        }

        private delegate void EnableServiceButtonDelegate(bool bEnable);

        /// <summary>
        /// Service button state, offered for a registered, sampling chip already tested.
        /// </summary>
        public void EnableServiceButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new EnableServiceButtonDelegate(EnableServiceButton), new object[] { bEnable });
                return;
            }

            if (_isReading)
            {
                //locked
                return;
            }

            btnService.Enabled = bEnable;
        }

        private delegate void EnableActivateButtonDelegate(bool bEnable);

        /// <summary>
        /// Enabled state of Activate. Visibility is set separately in ShowActivateButton.
        /// </summary>
        public void EnableActivateButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new EnableActivateButtonDelegate(EnableActivateButton), new object[] { bEnable });
                return;
            }

            if (_isReading)
            {
                //locked
                return;
            }

            btnActivate.Enabled = bEnable;
        }

        private delegate void ShowActivateButtonDelegate(bool bEnable);

        /// <summary>
        /// Visibility of Activate. It obeys the same reading lock as the enable methods.
        /// </summary>
        public void ShowActivateButton(bool bShow)
        {
            if (InvokeRequired)
            {
                Invoke(new ShowActivateButtonDelegate(ShowActivateButton), new object[] { bShow });
                return;
            }

            if (_isReading)
            {
                //locked
                return;
            }

            btnActivate.Visible = bShow;
        }

        /// <summary>
        /// Delegate with a bool result, so Invoke can return the dialog outcome to the calling
        /// thread.
        /// </summary>
        private delegate bool ShowMessageWithResultForDumpDelegate(int messageNumber, string file = "");

        /// <summary>
        /// Message 1 asks for a memory dump; any other number reports a finished dump and fills the
        /// file name into the text.
        /// </summary>
        public bool ShowMessageWithResultForDump(int messageNumber, string file = "")
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new ShowMessageWithResultForDumpDelegate(ShowMessageWithResultForDump), new object[] { messageNumber, file });
            }

            var text = messageNumber == 1 ? Resources.Terminal_MemoryDumpMustBeDone : string.Format(Resources.Terminal_MemoryDumpHasBeenDone, file);
            var result = MessageBox.Show(text, Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // With only an OK button this always returns false.
            return result == DialogResult.Yes;
        }

        private delegate void ShowMessageDelegate(string message);

        /// <summary>
        /// Modal info box. When called from a reader thread, that thread waits until the user
        /// closes it.
        /// </summary>
        public void ShowMessage(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new ShowMessageDelegate(ShowMessage), new object[] { message });
                return;
            }
            MessageBox.Show(message, Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private delegate bool ShowQuestionDelegate(string cQuestion);

        /// <summary>
        /// Yes/No question box. It returns true only for Yes; the Invoke result is cast back to
        /// bool.
        /// </summary>
        public bool ShowQuestion(string cQuestion)
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new ShowQuestionDelegate(ShowQuestion), new object[] { cQuestion });
            }
            DialogResult result = MessageBox.Show(cQuestion, Resources.Terminal_Info, MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Question);
            return result == DialogResult.Yes;
        }

        private delegate void ShowErrorDelegate(string error);

        /// <summary>
        /// Error box with the info title and an error icon. It blocks the calling thread like
        /// ShowMessage.
        /// </summary>
        public void ShowError(string error)
        {
            if (InvokeRequired)
            {
                Invoke(new ShowErrorDelegate(ShowError), new object[] { error });
                return;
            }
            MessageBox.Show(error, Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private delegate void SetStatusDelegate(int iValue);

        /// <summary>
        /// Sets the progress bar and the percent label, for example 31 shows "31%". A value outside
        /// the bar's Minimum..Maximum throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetStatus(int iValue)
        {
            if (InvokeRequired)
            {
                Invoke(new SetStatusDelegate(SetStatus), new object[] { iValue });
                return;
            }

            progressBar.Value = iValue;
            progressBar.Refresh();

            lblStatus.Text = iValue.ToString() + "%";
        }

        private delegate void SetReadingModeDelegate(bool bReading);

        /// <summary>
        /// Shows or hides the progress controls and resets the bar to 0.
        /// </summary>
        public void SetReadingMode(bool bReading)
        {
            if (InvokeRequired)
            {
                Invoke(new SetReadingModeDelegate(SetReadingMode), new object[] { bReading });
                return;
            }

            lblComment.Visible = bReading;
            lblStatus.Visible = bReading;
            progressBar.Value = 0;
            progressBar.Visible = bReading;

            // Broadcasts the reading state through the event aggregator under the key "reading",
            // so other views can react.
            this.Send(MessageType.SetReading, new KeyValuePair<string, object>("reading", bReading));
            Invalidate();
        }

        private delegate void SetCommandTextDelegate(string cCommand, int iForceValue);

        /// <summary>
        /// Colors the command panel and sets its text by force band. It also records the force in
        /// _currentForce.
        /// </summary>
        public void SetCommandText(string cCommand, int iForceValue)
        {
            if (InvokeRequired)
            {
                Invoke(new SetCommandTextDelegate(SetCommandText), new object[] { cCommand, iForceValue });
                return;
            }

            _currentForce = iForceValue;

            // From 60 the progress controls keep their visibility, so a read in progress stays
            // visible while force updates arrive.
            if (iForceValue == 0)
            {
                panelCommands.BackColor = Color.FromArgb(100, Color.Red);

                lblComment.Visible = false;
                lblStatus.Visible = false;
                progressBar.Visible = false;
                lblCommands.Text = Resources.Terminal_LoadBraces;
            }

            if (iForceValue > 0 && iForceValue < 25)
            {
                panelCommands.BackColor = Color.FromArgb(100, Color.Red);

                lblComment.Visible = false;
                lblStatus.Visible = false;
                progressBar.Visible = false;
                lblCommands.Text = Resources.Terminal_CheckBracesPosition;
            }

            if (iForceValue >= 25 && iForceValue < 60)
            {
                panelCommands.BackColor = Color.FromArgb(100, Color.Orange);

                lblComment.Visible = false;
                lblStatus.Visible = false;
                progressBar.Visible = false;
                lblCommands.Text = Resources.Terminal_CheckBracesPosition;
            }

            // Orange below 90 and green from 90, which matches the text bands in
            // FieldForceChanged.
            if (iForceValue >= 60 && iForceValue < 90)
            {
                panelCommands.BackColor = Color.FromArgb(100, Color.Orange);

                lblCommands.Text = Resources.Terminal_BracesPositionNotPerfect_Tech;
            }

            if (iForceValue >= 90)
            {
                panelCommands.BackColor = Color.FromArgb(100, Color.Green);

                lblCommands.Text = Resources.Terminal_BracesPositioned_Tech;
            }

            // Overrides the position text whenever the registered chip is not yet sampling.
            if (_chipRegistered && _chipInfo != null && !_chipInfo.SamplingActivated)
            {
                //Chip needs activation first
                lblCommands.Text = Resources.Terminal_ActivateChip_Tech;
            }
        }

        private delegate void ShowRegisterInProgressDelegate(bool show);

        /// <summary>
        /// The label text is reassigned on each call, so it follows the current language.
        /// </summary>
        public void ShowRegisterInProgress(bool show)
        {
            if (InvokeRequired)
            {
                Invoke(new ShowRegisterInProgressDelegate(ShowRegisterInProgress), new object[] { show });
                return;
            }
            lblRegisterInProgress.Text = Resources.Chip_RegisterInProgress;
            lblRegisterInProgress.Visible = show;
        }

        private delegate void SetFieldForceDelegate(decimal force);

        /// <summary>
        /// Moves the gauge and colors it by force. The color bands are separate from those of the
        /// command panel.
        /// </summary>
        public void SetFieldForce(decimal force)
        {
            if (InvokeRequired)
            {
                Invoke(new SetFieldForceDelegate(SetFieldForce), new object[] { force });
                return;
            }

            // The gauge takes a float. The decimal is converted without rounding to int.
            slideGauge.Value = (float)force;

            // The gauge turns green from 75, while the command panel turns green only from 90.
            // Both scales are separate on purpose of the code, so changing one does not move the
            // other.
            if (force >= 0 && force < 25)
            {
                slideGauge.ShadowColor = Color.Red;
            }

            if (force >= 25 && force < 75)
            {
                slideGauge.ShadowColor = Color.Orange;
            }

            if (force >= 75)
            {
                slideGauge.ShadowColor = Color.Green;
            }
        }

        public void DoMemoryDump()
        {
        }

        /// <summary>
        /// Registration after the OEM check: parse the technician id, take server time, ask for
        /// category and optional patient, create the server record, then start the chip write chain
        /// with the technician word.
        /// </summary>
        private void ShowRegisterChip(string chipSerial)
        {
            var customerId = Guid.Empty;

            // A non-Guid string stops registration with the tech-id-missing message.
            string techGuidString = _communicationService.GetCustomerId();
            // The customer id is used as the technician id written to the chip. If it does not
            // parse, registration stops before anything is written.
            if (Guid.TryParse(techGuidString, out _techId))
            {
                //ask for date and category
                _activationDate = _communicationService.GetCurrentSystemDate();
                // The server time is shown in local time in the dialog, but _activationDate keeps
                // the server value for the chip and CreateChip.
                var activationDate = _activationDate.ToLocalTime();
                // A new dialog instance is resolved from the container on each registration.
                var frm = _kernel.Get<FrmTimeAndCategory>();
                frm.SetTime(activationDate);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // A cancelled dialog leaves _categoryId empty and aborts registration.
                    _categoryId = frm.GetSelectedCategoryId();

                    //ask for customer
                    if (ShowQuestion(Resources.Chip_Question_AssignToMedic))
                    {
                        // Assigning a patient is optional. Declining either question leaves
                        // customerId as Guid.Empty.
                        var patientEdit = _kernel.Get<FrmPatient>();
                        patientEdit.SetTechVersion(true);
                        // Needs the control to be hosted in FrmMain, so the patient dialog uses
                        // the same server connection.
                        patientEdit.CurrentConnection = ((FrmMain)ParentForm).CurrentConnection;
                        if (patientEdit.ShowDialog() == DialogResult.OK)
                        {
                            customerId = patientEdit.GetSelectedClientId();
                        }
                        else
                        {
                            customerId = Guid.Empty;
                        }
                    }
                    else
                    {
                        customerId = Guid.Empty;
                    }

                    //create chip without expiration date (it's optional)
                    _chipToRegister = _communicationService.CreateChip(_currentChipId, customerId, _activationDate, null, _categoryId, "");

                    // The server record exists before the chip is written. If a later write or the
                    // activation fails, only a failed activation deletes it.
                    if (_chipToRegister != null)
                    {
                        List<byte> writeTech = new List<byte>(_techId.ToByteArray());
                        // Starts the chain at word 7. SetCategory, SetActivationDate and
                        // ActivateChip follow from OnWordWrittenAndLocked.
                        _dataTerminalService.WriteAndLockWord(writeTech, "SetTech", 7);
                    }
                    else
                    {
                        ShowError(Resources.Err_ChipNotCreated);
                        ResetChip();
                        _dataTerminalService.LookForChip();
                    }
                }
                else
                {
                    // The user cancelled the time/category dialog. Nothing has been created or
                    // written beyond a possible OEM word.
                    ShowMessage(Resources.Err_RegistrationAborted);
                    ResetChip();
                    _dataTerminalService.LookForChip();
                }
            }
            else
            {
                // Without a valid technician id nothing is written to the chip.
                ShowMessage(Resources.Err_RegistrationAborted_TechIdMissing);
                ResetChip();
                _dataTerminalService.LookForChip();
            }
        }

        private void ReadData()
        {
        }

        /// <summary>
        /// Handlers are attached on activation and removed in Deactivate, so a hidden view does not
        /// react to reader events. The two methods must list the same events.
        /// </summary>
        public void Activate()
        {
            // Each += must have a matching -= in Deactivate, or a hidden view would keep reacting
            // and handlers would pile up on reactivation.
            _dataTerminalService.OnChipPresentChanged += _dataTerminalService_OnChipPresentChanged;
            _dataTerminalService.OnFieldForceChanged += _dataTerminalService_FieldForceChanged;
            _dataTerminalService.OnReaderDataChanged += _dataTerminalService_OnReaderDataChanged;
            _dataTerminalService.OnReaderError += _dataTerminalService_OnReaderError;
            _dataTerminalService.OnReaderDataStatusChanged += _dataTerminalService_OnReaderDataStatusChanged;
            _dataTerminalService.OnMemoryDumpChanged += _dataTerminalService_OnMemoryDumpChanged;
            _dataTerminalService.OnReaderPresentChanged += _dataTerminalService_OnReaderPresentChanged;
            _dataTerminalService.OnWordRead += _dataTerminalService_OnWordRead;
            _dataTerminalService.OnActivated += _dataTerminalService_OnActivated;
            _dataTerminalService.OnWordWritten += _dataTerminalService_OnWordWritten;
            _dataTerminalService.OnWordWrittenAndLocked += _dataTerminalService_OnWordWrittenAndLocked;
            _dataTerminalService.OnLocked += _dataTerminalService_OnLocked;

            // The percent label stays hidden until SetReadingMode shows it for a read.
            lblStatus.Visible = false;

            // Starts the reader if another view stopped it. The constructor does the same check.
            if (!_dataTerminalService.IsReaderRunning())
            {
                _dataTerminalService.StartReader();
            }
        }

        /// <summary>
        /// Detaches the same twelve handlers that Activate attached.
        /// </summary>
        public void Deactivate()
        {
            _dataTerminalService.OnChipPresentChanged -= _dataTerminalService_OnChipPresentChanged;
            _dataTerminalService.OnFieldForceChanged -= _dataTerminalService_FieldForceChanged;
            _dataTerminalService.OnReaderDataChanged -= _dataTerminalService_OnReaderDataChanged;
            _dataTerminalService.OnReaderError -= _dataTerminalService_OnReaderError;
            _dataTerminalService.OnReaderDataStatusChanged -= _dataTerminalService_OnReaderDataStatusChanged;
            _dataTerminalService.OnMemoryDumpChanged -= _dataTerminalService_OnMemoryDumpChanged;
            _dataTerminalService.OnReaderPresentChanged -= _dataTerminalService_OnReaderPresentChanged;
            _dataTerminalService.OnWordRead -= _dataTerminalService_OnWordRead;
            _dataTerminalService.OnActivated -= _dataTerminalService_OnActivated;
            _dataTerminalService.OnWordWritten -= _dataTerminalService_OnWordWritten;
            _dataTerminalService.OnWordWrittenAndLocked -= _dataTerminalService_OnWordWrittenAndLocked;
            _dataTerminalService.OnLocked -= _dataTerminalService_OnLocked;
        }

        /// <summary>
        /// The step must be RegisterChip before the read, or OnWordRead ignores the CheckOEM
        /// result.
        /// </summary>
        private void btnRegister_Click(object sender, EventArgs e)
        {
            _step = Step.RegisterChip;
            ShowRegisterInProgress(true);
            // Reads word 5. The answer arrives in OnWordRead under "CheckOEM".
            _dataTerminalService.ReadWord("CheckOEM", 5);
        }

        /// <summary>
        /// Checks the chip's server record, locks the buttons, captures server time and starts a
        /// data read that ends in SaveTestData.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // The cursor stays waiting until ResetChip sets it back.
            SetMousePointer(Cursors.WaitCursor);
            SetStatus(0);

            _step = Step.TestChip;

            // The chip must exist on the server. Otherwise the test is refused before any read.
            var chip = _communicationService.GetChipBySerial(_currentChipId);
            if (chip != null)
            {
                var activationDate = chip.ActivationDate;
                // A chip activated more than two years ago (UTC) is refused before any read
                // starts.
                if (activationDate.AddYears(2) < DateTime.UtcNow)
                {
                    ShowError(string.Format(Resources.ChipTooOld, chip.ActivationDate.ToLocalTime().ToShortDateString()));
                    ResetChip();
                    return;
                }

                // A chip locked on the server is refused the same way as a too-old one.
                if (chip.Locked)
                {
                    ShowError(Resources.ChipLocked);
                    ResetChip();
                    return;
                }

                // Buttons are locked before _isReading is set, because the lock flag makes later
                // enable and disable calls no-ops.
                LockAllButtons();

                SetIsReading(true);
                SetReadingMode(true);                
                // Server time is captured before the read and becomes the timestamp of the newest
                // measurement in SaveTestData.
                _currentSystemDate = _communicationService.GetCurrentSystemDate();
                // Progress arrives through OnReaderDataStatusChanged and the data through
                // OnReaderDataChanged with step TestChip.
                _dataTerminalService.ReadData(false);
            }
            else
            {
                ShowError(Resources.Test_Failed_UnknownChip);
                ResetChip();
            }
        }

        /// <summary>
        /// Same checks and read as Test, but the result goes to ServiceTestData and no test date is
        /// written.
        /// </summary>
        private void btnService_Click(object sender, EventArgs e)
        {
            SetMousePointer(Cursors.WaitCursor);
            SetStatus(0);

            // Set before the server call, so an early ResetChip still returns to LookForChip.
            _step = Step.ServiceChip;
            var chip = _communicationService.GetChipBySerial(_currentChipId);
            if (chip != null)
            {
                var activationDate = chip.ActivationDate;
                if (activationDate.AddYears(2) < DateTime.UtcNow)
                {
                    ShowError(string.Format(Resources.ChipTooOld, chip.ActivationDate.ToLocalTime().ToShortDateString()));
                    ResetChip();
                    return;
                }

                if (chip.Locked)
                {
                    ShowError(Resources.ChipLocked);
                    ResetChip();
                    return;
                }

                LockAllButtons();

                SetIsReading(true);
                SetReadingMode(true);                
                // No server time is taken, because service results are not timestamped.
                _dataTerminalService.ReadData(false);
            }
            else
            {
                //Test failed - chip does not exists on server
                ShowError(Resources.Test_Failed_UnknownChip);
                ResetChip();
            }
        }

        /// <summary>
        /// Activates the chip already in the field with no server call. OnActivated reports the
        /// result under ManualActivation.
        /// </summary>
        private void btnActivate_Click(object sender, EventArgs e)
        {
            _step = Step.ManualActivation;
            _dataTerminalService.ActivateChip();
        }

        /// <summary>
        /// Disposes the designer components. Reader handlers are detached in Deactivate, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
