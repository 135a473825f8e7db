/*
 * Drives a chip reader screen in which data terminal events update the reader, chip and
 * field-force displays, and a private Step value decides which replies are acted on. With enough
 * field force the server is asked whether the chip is registered and locked, which shows the
 * register button or enables start. Registering chains chip word reads that are checked against
 * server values, then creates the chip on the server and starts a read. A read turns reader items
 * into timestamped measurements, uploads and analyses them, then sets the chip pointer, whose
 * completion event resets the per-chip state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TheraMon2Client.EventAggregator;
using TheraMon2Client.Properties;
using TheraMon2Client.DataTerminal.Interfaces;
using System.Drawing;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using System.Windows.Forms;
using System.Threading;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;
using TheraMon2Client.Helper;
using System.Diagnostics;
using Ninject;

namespace TheraMon2Client.Views
{
    public partial class UcStandard : UserControl, IView
    {
        #region member

        /// <summary>
        /// Source of all reader events and chip commands. Its handlers are attached only between
        /// Activate and Deactivate, so events raised outside that window never reach this view.
        /// </summary>
        private readonly IDataTerminalService _dataTerminalService;
        /// <summary>
        /// Server calls are made synchronously from event handlers and button clicks: registration,
        /// lock and chip lookups, chip creation, upload and analysis all wait for their answer
        /// before the handler goes on.
        /// </summary>
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Used only to resolve the patient selection form during registration.
        /// </summary>
        private readonly IKernel _kernel;

        /// <summary>
        /// Last field force as an int. Its value picks which range branch runs in the field force
        /// handler.
        /// </summary>
        private int _iForceValue = 0;
        /// <summary>
        /// Written by SetCommandText with each force value it displays.
        /// </summary>
        private int _currentForce;
        /// <summary>
        /// Serial of the chip in the field, with an empty string meaning no chip. The registration,
        /// lock, creation and upload calls all use this value as their key.
        /// </summary>
        private string _currentChipId = "";
        /// <summary>
        /// Current workflow step. The successful branches of the word read, write-and-lock, reader
        /// data and memory dump handlers ignore events that don't match it.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Chip test date taken from the registration chain and passed on to CreateChip. ResetChip
        /// sets it back to DateTime.MinValue.
        /// </summary>
        private DateTime _testDate;
        /// <summary>
        /// Chip activation date taken from the registration chain and passed on to CreateChip.
        /// ResetChip sets it back to DateTime.MinValue.
        /// </summary>
        private DateTime _activationDate;
        /// <summary>
        /// Server system date fetched when a read or dump starts. SaveData uses it as the timestamp
        /// of the newest measurement.
        /// </summary>
        private DateTime _currentSystemDate;
        /// <summary>
        /// Category read from the chip during registration, or Guid.Empty when the reply could not
        /// be parsed.
        /// </summary>
        private Guid _categoryId;
        /// <summary>
        /// Server answer to whether the current chip is registered. It only holds a server answer
        /// while _chipRegisteredQueryDone is true.
        /// </summary>
        private bool _chipRegistered = false;
        /// <summary>
        /// Keeps the registration query to one call per chip until ResetChip clears the flag.
        /// </summary>
        private bool _chipRegisteredQueryDone = false;
        /// <summary>
        /// Keeps the lock query to one call per chip until ResetChip clears the flag.
        /// </summary>
        private bool _chipLockedQueryDone = false;
        /// <summary>
        /// Server answer to whether the chip is locked. While it is true, the field force handler
        /// never enables start.
        /// </summary>
        private bool _chipLocked = false;
        /// <summary>
        /// Mirrors the last ReaderConnected call, so TranslateView picks the matching status text
        /// after a language change.
        /// </summary>
        private bool _readerConnected = false;
        /// <summary>
        /// While this is true, EnableStartButton and EnableRegisterButton leave both buttons as
        /// they are.
        /// </summary>
        private bool _isReading = false;
        /// <summary>
        /// Chip info from the last chip present event; ResetChip sets it back to null.
        /// </summary>
        private ReaderDataChipInfo _chipInfo = null;

        #endregion

        /// <summary>
        /// LookForChip is the idle step and the only one in which the field force handler runs the
        /// server checks. A register click sets RegisterChip for the word read chain, and a read or
        /// dump sets ReadChip until the chip is reset.
        /// </summary>
        private enum Step
        {
            RegisterChip = 0,
            LookForChip = 1,
            ReadChip = 2
        }

        /// <summary>
        /// Dependencies are injected. The view starts in LookForChip with no chip, and reader
        /// handlers are not attached until Activate runs.
        /// </summary>
        public UcStandard(IDataTerminalService dataTerminalService,
                          ICommunicationService communicationService,
                          IKernel kernel)
        {
            _dataTerminalService = dataTerminalService;
            _communicationService = communicationService;
            _kernel = kernel;

            // InitializeComponent must run before TranslateView and ReaderConnected, because both
            // write to designer-created controls.
            InitializeComponent();

            TranslateView();

            // Starting in LookForChip lets the field force handler run the registration check as
            // soon as a chip id arrives.
            _step = Step.LookForChip;
            _currentChipId = "";
            _chipRegistered = false;
            _currentForce = 0;
            _chipInfo = null;

            // If the reader is already running no present event may come, so the connected state
            // is shown directly.
            if (!_dataTerminalService.IsReaderRunning())
                _dataTerminalService.StartReader();
            else
                ReaderConnected(true);

            // Language change messages from the event aggregator rerun TranslateView using the
            // stored connection state.
            this.Subscribe(MessageType.LanguageChanged, ChangeLanguage);
        }

        /// <summary>
        /// Sets both button texts and the reader status text from the current resources. The status
        /// image is set only in ReaderConnected, so a language change keeps it.
        /// </summary>
        private void TranslateView()
        {
            btnRegister.Text = Resources.UcStandard_Btn_Register;
            btnStart.Text = Resources.UcStandard_Btn_Start;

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
        /// The message content is ignored, so every language change message retranslates the whole
        /// view.
        /// </summary>
        private void ChangeLanguage(EventMessage message)
        {
            TranslateView();
        }

        #region ReaderEvents

        /// <summary>
        /// When the reader disappears, the chip and the reading flag are cleared before the status
        /// label is updated. When a reader appears, only the label changes.
        /// </summary>
        void _dataTerminalService_OnReaderPresentChanged(object sender, ReaderPresentEventArgs e)
        {
            //reader is gone
            if (!e.ReaderIsPresent)
            {
                // ResetChip runs before SetIsReading(false), so its LockAllButtons call still sees
                // the reading flag as it was. During a read, both buttons therefore keep their
                // state.
                ResetChip();
                SetIsReading(false);
            }

            ReaderConnected(e.ReaderIsPresent);
        }

        /// <summary>
        /// A chip present event with an empty id means the chip has left, and a different non-empty
        /// id counts as a new chip. The same id reported again keeps all state, so server queries
        /// are not repeated. Example: A1 followed by A1 keeps the flags, while A1 followed by B2
        /// resets the state and then stores B2.
        /// </summary>
        void _dataTerminalService_OnChipPresentChanged(object sender, ChipPresentEventArgs e)
        {
            //disconnected
            if (e.ChipId == "")
            {
                ResetChip();
            }

            //switch to new chip
            if (e.ChipId != "" && _currentChipId != e.ChipId)
            {
                ResetChip();
            }

            // The id is stored after any reset, because ResetChip clears _currentChipId.
            _currentChipId = e.ChipId;
            _chipInfo = e.ChipInfo;

            // Updates the chip label; an empty id shows the not-recognized text.
            ChipConnected(_currentChipId);

            // A pointer mismatch forces a memory dump instead of a normal read; the message box
            // only informs and its result is not used.
            if (e.PointerMismatch)
            {
                ShowMessageWithResultForDump(1);

                // The id was stored above, so DoMemoryDump looks up the new chip on the server.
                // ResetChip left the step at LookForChip, and DoMemoryDump moves it on to
                // ReadChip.
                DoMemoryDump();
            }
        }

        void _dataTerminalService_OnReaderDataStatusChanged(object sender, ReaderDataStatusEventArgs e)
        {
            // Converts progress to a whole percentage rounded to two decimals first, e.g. Current
            // 37 of Max 120 gives 0.31, then 31. A Max of zero throws DivideByZeroException.
            var iPercent = (int)(Math.Round((e.Current / (decimal)e.Max), 2) * 100);
            // A Current above Max gives more than 100; for example, 130 of 120 rounds to 1.08 and
            // gives 108 for the progress bar.
            SetStatus(iPercent);
        }

        /// <summary>
        /// Maps field force to UI ranges. At 0 the braces are missing and the chip is dropped, from
        /// 1 to 59 both buttons are locked, and from 60 up positioning text is shown and the server
        /// checks may run. A negative force matches no range here, so only the gauge changes.
        /// </summary>
        void _dataTerminalService_FieldForceChanged(object sender, FieldForceChangedEventArgs e)
        {
            _iForceValue = (int)e.Force;

            //set gauge
            SetFieldForce(_iForceValue);

            //no magnet
            if (_iForceValue == 0)
            {
                // Clears the chip label. The id and registration flag are cleared below, but the
                // query flags are left for ResetChip.
                ChipConnected("");

                //show text
                SetCommandText(Resources.Terminal_LoadBraces, _iForceValue);

                //stop reading and looking for chip
                LockAllButtons();
                // After this, the register button reappears only through the registration check at
                // a force of 60 or above.
                ViewRegisterButton(false);

                _currentChipId = "";
                _chipRegistered = false;

                // Returning to LookForChip makes any pending successful word reply or reader data
                // event fail its step check and be ignored.
                _step = Step.LookForChip;
            }

            // The two ranges below 60 run the same code here; only SetCommandText and the gauge
            // tell them apart, by color.
            if (_iForceValue > 0 && _iForceValue < 25)
            {
                //texts
                SetCommandText(Resources.Terminal_CheckBracesPosition, _iForceValue);

                //stop reading and looking for chip
                LockAllButtons();
            }

            if (_iForceValue >= 25 && _iForceValue < 60)
            {
                //texts
                SetCommandText(Resources.Terminal_CheckBracesPosition, _iForceValue);

                //stop reading and looking for chip
                LockAllButtons();
            }

            // Field force events arrive repeatedly, so registration and lock checks must run only
            // while looking for a chip and only once per chip, otherwise each event would hit the
            // server.
            if (_iForceValue >= 60)
            {
                //displays
                if (_iForceValue < 90)
                {
                    //texts
                    SetCommandText(Resources.Terminal_BracesPositionNotPerfect, _iForceValue);
                }
                else
                {
                    //texts
                    SetCommandText(Resources.Terminal_BracesPositioned, _iForceValue);
                }

                //Check if chip is registered; the buttons wait for the chip's id
                if (_step == Step.LookForChip && !String.IsNullOrWhiteSpace(_currentChipId))
                {
                    // Example: a force of 95 with chip A1 in LookForChip asks the server once.
                    // Later events at 92 or 97 reuse the stored _chipRegistered.
                    if (!_chipRegisteredQueryDone && !String.IsNullOrWhiteSpace(_currentChipId))
                    {
                        // The server is asked at most once per chip; the flag is cleared only by
                        // ResetChip, so a new chip or a reconnect triggers a fresh query.
                        _chipRegistered = _communicationService.IsChipRegistered(_currentChipId);
                        _chipRegisteredQueryDone = true;
                    }

                    // An unregistered chip gets a visible, enabled register button. Start is not
                    // touched, so it keeps whatever state earlier calls left.
                    if (!_chipRegistered)
                    {
                        //allow activation
                        ViewRegisterButton(true);
                        EnableRegisterButton(true);
                    }
                    else
                    {
                        // A registered chip hides the register button, and only then is the lock
                        // state asked.
                        ViewRegisterButton(false);

                        //Check if chip is locked; the answer is kept, so start is offered again when
                        //the field comes back
                        if (!_chipLockedQueryDone && !String.IsNullOrWhiteSpace(_currentChipId))
                        {
                            _chipLocked = _communicationService.IsChipLocked(_currentChipId);
                            _chipLockedQueryDone = true;
                        }

                        // A locked chip leaves start untouched. ReadData also refuses chips that
                        // the server record marks as locked.
                        if (!_chipLocked)
                        {
                            //allow read chip
                            EnableStartButton(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registration is a chain of word reads: CheckOEM, GetCategory, SetTestDate,
        /// SetActivationDate, then DentistID1 to DentistID3. Each reply starts the next read, and
        /// any failure returns to LookForChip and shows an error.
        /// </summary>
        void _dataTerminalService_OnWordRead(object sender, WordReadEventArgs e)
        {
            // A reply with HasError skips every type check and aborts whatever chain was running,
            // whatever the step.
            if (!e.HasError)
            {
                // Replies are matched on both the step and the type string, so a late reply
                // arriving after the step changed is ignored.
                if (_step == Step.RegisterChip && e.Type == "CheckOEM")
                {
                    // new Guid(byte[]) throws unless the reply is exactly 16 bytes. Failures in
                    // GetOemId also land in the catch below.
                    try
                    {
                        //Check OEM
                        var oemId = new Guid(e.Result.ToArray());
                        var oemIdServer = _communicationService.GetOemId();

                        // The chip OEM id is compared as a string with the server value, so both
                        // must use the same Guid format.
                        if (oemId.ToString() == oemIdServer)
                        {
                            //Get CategoryId
                            _dataTerminalService.ReadWord("GetCategory", 8);
                        }
                        else
                        {
                            // Each failure path hides register, returns to LookForChip and
                            // restarts chip search before the modal error box is shown.
                            ViewRegisterButton(false);

                            _step = Step.LookForChip;
                            _dataTerminalService.LookForChip();

                            // Both ids go into the message so the two values can be compared on
                            // screen.
                            ShowError(Resources.Err_OEM_Wrong + "(Chip: " + oemId.ToString() + ", Server: " + oemIdServer + ")");
                        }
                    }
                    catch
                    {
                        ViewRegisterButton(false);

                        _step = Step.LookForChip;
                        _dataTerminalService.LookForChip();

                        ShowError(Resources.Err_OEM_NotReadable);
                    }
                }

                // A category parse error is not fatal: the chain goes on to the test date with
                // Guid.Empty.
                if (_step == Step.RegisterChip && e.Type == "GetCategory")
                {
                    try
                    {
                        _categoryId = new Guid(e.Result.ToArray());

                        //Check test date
                        _dataTerminalService.ReadWord("SetTestDate", 9);
                    }
                    catch
                    {
                        _categoryId = Guid.Empty;

                        //Check test date
                        _dataTerminalService.ReadWord("SetTestDate", 9);
                    }
                }

                if (_step == Step.RegisterChip && e.Type == "SetTestDate")
                {
                    try
                    {
                        //test date are the last 8 bytes of the pointer 2
                        e.Result.RemoveRange(8, 8);
                        // RemoveRange(8, 8) leaves the first eight bytes, which BitConverter reads
                        // in machine byte order. A reply shorter than 16 bytes throws in
                        // RemoveRange and reaches the catch.
                        var iTest = BitConverter.ToInt64(e.Result.ToArray(), 0);

                        // FromBinary decodes the 64-bit value into ticks and kind and throws on
                        // invalid input. SpecifyKind then labels the result UTC without shifting
                        // its ticks, so it can be compared with DateTime.UtcNow.
                        _testDate = DateTime.FromBinary(iTest);
                        _testDate = DateTime.SpecifyKind(_testDate, DateTimeKind.Utc);

                        //chip TestDate not older than 3 Years
                        var dtCurrent = DateTime.UtcNow;

                        // A test date more than three years in the past or later than now rejects
                        // the chip.
                        if (dtCurrent.AddYears(-3) > _testDate)
                        {
                            // Reached when the test date lies before now minus three years, for
                            // example three years and one day ago.
                            ViewRegisterButton(false);

                            _step = Step.LookForChip;
                            _dataTerminalService.LookForChip();

                            // The message for an old date shows both the chip test date and the
                            // current UTC time.
                            ShowError(string.Format(Resources.Err_TestDate_NotCorrect_ValueOld,
                                                    _testDate.ToString(),
                                                    DateTime.UtcNow.ToString()));
                        }
                        else if (DateTime.UtcNow < _testDate)
                        {
                            ViewRegisterButton(false);

                            _step = Step.LookForChip;
                            _dataTerminalService.LookForChip();

                            ShowError(string.Format(Resources.Err_TestDate_NotCorrect_Value,
                                                    _testDate.ToString(),
                                                    DateTime.UtcNow.ToString()));
                        }
                        else
                        {
                            //Check activation date
                            _dataTerminalService.ReadWord("SetActivationDate", 6);
                        }
                    }
                    catch
                    {
                        // Reached for short replies and undecodable binary dates.
                        ViewRegisterButton(false);

                        _step = Step.LookForChip;
                        _dataTerminalService.LookForChip();

                        ShowError(Resources.Err_TestDate_NotCorrect);
                    }
                }

                // Activation dates use the same decoding and the same window as the test date: no
                // more than three years old and not in the future. Both rejections show one
                // message.
                if (_step == Step.RegisterChip && e.Type == "SetActivationDate")
                {
                    try
                    {
                        //activation date are the last 8 bytes of the pointer 3
                        e.Result.RemoveRange(8, 8);
                        var iActivate = BitConverter.ToInt64(e.Result.ToArray(), 0);

                        _activationDate = DateTime.FromBinary(iActivate);
                        _activationDate = DateTime.SpecifyKind(_activationDate, DateTimeKind.Utc);

                        //chip ActivationDate not older than 3 Years
                        var dtCurrent = DateTime.UtcNow;

                        if (dtCurrent.AddYears(-3) > _activationDate)
                        {
                            ViewRegisterButton(false);

                            _step = Step.LookForChip;
                            _dataTerminalService.LookForChip();

                            ShowError(string.Format(Resources.Err_ActivationDate_NotCorrect_Value, _activationDate.ToString()));
                        }
                        else if (DateTime.UtcNow < _activationDate)
                        {
                            ViewRegisterButton(false);

                            _step = Step.LookForChip;
                            _dataTerminalService.LookForChip();

                            ShowError(string.Format(Resources.Err_ActivationDate_NotCorrect_Value, _activationDate.ToString()));
                        }
                        else
                        {
                            //Check dentist_memberid
                            _dataTerminalService.ReadWord("DentistID1", 10);
                        }
                    }
                    catch
                    {
                        ViewRegisterButton(false);

                        _step = Step.LookForChip;
                        _dataTerminalService.LookForChip();

                        ShowError(Resources.Err_ActivationDate_NotCorrect);
                    }
                }

                // DentistID1 to DentistID3 are three slots. An empty slot gets the customer id
                // written and locked. A slot that already holds the customer id means the chip
                // belongs here and goes straight to ShowRegisterChip, and any other id moves on to
                // the next slot. Example: slot 1 holds another id and slot 2 is empty, so the
                // customer id is written with 11.
                if (_step == Step.RegisterChip && e.Type == "DentistID1")
                {
                    try
                    {
                        //Check dentist_memberid
                        var dentistId = new Guid(e.Result.ToArray());

                        // When a slot is empty, the chain goes on to ShowRegisterChip from the
                        // write-and-lock handler, not from here.
                        if (dentistId == Guid.Empty)
                        {
                            // Guid.Parse throws if the customer id is not a valid Guid, which
                            // lands in the catch and reports the dentist id as unreadable.
                            var guidDentist = Guid.Parse(_communicationService.GetCustomerId());
                            // ToByteArray and the Guid(byte[]) constructor use the same byte
                            // order, so the written slot reads back as this Guid.
                            var buffer = new List<byte>(guidDentist.ToByteArray());

                            _dataTerminalService.WriteAndLockWord(buffer, "WriteDentistID", 10);
                        }
                        else
                        {
                            // The match is an exact string comparison against Guid's default
                            // lowercase, hyphenated text.
                            if (dentistId.ToString() == _communicationService.GetCustomerId())
                            {
                                ShowRegisterChip(_currentChipId);
                            }
                            else
                            {
                                _dataTerminalService.ReadWord("DentistID2", 11);
                            }
                        }
                    }
                    catch
                    {
                        ViewRegisterButton(false);

                        _step = Step.LookForChip;
                        _dataTerminalService.LookForChip();

                        ShowError(Resources.Err_DentistID_NotReadable);
                    }
                }

                // Same logic as the first slot, falling through to the third slot.
                if (_step == Step.RegisterChip && e.Type == "DentistID2")
                {
                    try
                    {
                        //Check dentist_memberid
                        var dentistId = new Guid(e.Result.ToArray());

                        if (dentistId == Guid.Empty)
                        {
                            var guidDentist = Guid.Parse(_communicationService.GetCustomerId());
                            var buffer = new List<byte>(guidDentist.ToByteArray());

                            _dataTerminalService.WriteAndLockWord(buffer, "WriteDentistID", 11);
                        }
                        else
                        {
                            if (dentistId.ToString() == _communicationService.GetCustomerId())
                            {
                                ShowRegisterChip(_currentChipId);
                            }
                            else
                            {
                                _dataTerminalService.ReadWord("DentistID3", 12);
                            }
                        }
                    }
                    catch
                    {
                        ViewRegisterButton(false);

                        _step = Step.LookForChip;
                        _dataTerminalService.LookForChip();

                        ShowError(Resources.Err_DentistID_NotReadable);
                    }
                }

                // Third and last slot: an id belonging to someone else here ends the chain with an
                // error.
                if (_step == Step.RegisterChip && e.Type == "DentistID3")
                {
                    try
                    {
                        //Check dentist_memberid
                        var dentistId = new Guid(e.Result.ToArray());

                        if (dentistId == Guid.Empty)
                        {
                            var guidDentist = Guid.Parse(_communicationService.GetCustomerId());
                            var buffer = new List<byte>(guidDentist.ToByteArray());

                            _dataTerminalService.WriteAndLockWord(buffer, "WriteDentistID", 12);
                        }
                        else
                        {
                            if (dentistId.ToString() == _communicationService.GetCustomerId())
                            {
                                ShowRegisterChip(_currentChipId);
                            }
                            else
                            {
                                ViewRegisterButton(false);

                                _step = Step.LookForChip;
                                _dataTerminalService.LookForChip();

                                // All three slots belong to other practices, so this chip cannot
                                // be registered here.
                                ShowError(Resources.Err_DentistID_Exhausted);
                            }
                        }
                    }
                    catch
                    {
                        ViewRegisterButton(false);

                        _step = Step.LookForChip;
                        _dataTerminalService.LookForChip();

                        ShowError(Resources.Err_DentistID_NotReadable);
                    }
                }
            }
            else
            {
                // Any read error, whatever the step or type, hides register, locks both buttons
                // and restarts chip search.
                ViewRegisterButton(false);
                LockAllButtons();

                _step = Step.LookForChip;
                _dataTerminalService.LookForChip();

                ShowError(Resources.Err_Read_General);
            }
        }

        /// <summary>
        /// Attached in Activate but takes no action; only write-and-lock continues the registration
        /// chain.
        /// </summary>
        void _dataTerminalService_OnWordWritten(object sender, WordWrittenEventArgs e)
        {
        }

        /// <summary>
        /// Completes a dentist slot claim from the word read handler by going on to patient
        /// assignment and chip creation.
        /// </summary>
        void _dataTerminalService_OnWordWrittenAndLocked(object sender, WordWrittenEventArgs e)
        {
            if (!e.HasError)
            {
                //WriteDentistID
                if (e.Type == "WriteDentistID" && _step == Step.RegisterChip)
                {
                    ShowRegisterChip(_currentChipId);
                }
            }
            else
            {
                // A failed write aborts any step, not only RegisterChip.
                ViewRegisterButton(false);
                LockAllButtons();

                _step = Step.LookForChip;
                _dataTerminalService.LookForChip();

                ShowError(Resources.Err_Write_General);
            }
        }

        /// <summary>
        /// Attached in Activate but takes no action.
        /// </summary>
        void _dataTerminalService_OnLocked(object sender, LockedEventArgs e)
        {
        }

        /// <summary>
        /// Attached in Activate but takes no action.
        /// </summary>
        void _dataTerminalService_OnActivated(object sender, ActivatedEventArgs e)
        {
        }

        /// <summary>
        /// Setting the first pointer is the last step of a read; the chip state is reset whether or
        /// not it succeeded.
        /// </summary>
        void _dataTerminalService_OnFirstPointerSet(object sender, FirstPointerSetEventArgs e)
        {
            // Reading mode is cleared first, then the reading flag, so ResetChip's LockAllButtons
            // runs with _isReading false and disables both buttons.
            SetReadingMode(false);
            SetIsReading(false);
            SetStatus(0);
            ResetChip();

            if (!e.HasError)
            {
                // Only a successful pointer set is confirmed to the server. It uses the serial
                // from the event, because ResetChip has already cleared _currentChipId.
                _communicationService.ConfirmFirstPointerSet(e.Serial);
                // The pauses block the calling thread around the saved-data message.
                Thread.Sleep(500);
                ShowMessage(Resources.Chip_DataSaved);
                Thread.Sleep(500);
            }
            else
            {
                ShowError(Resources.Err_FirstPointerNotSet);
            }
        }

        /// <summary>
        /// Reader errors show the reader's information text. Only the id and registration flag are
        /// cleared; the step and query flags keep their values.
        /// </summary>
        void _dataTerminalService_OnReaderError(object sender, ReaderErrorEventArgs e)
        {
            _currentChipId = "";
            _chipRegistered = false;

            // EnableStartButton runs before SetIsReading(false), so during a read its guard still
            // sees _isReading true and the start button keeps its state.
            EnableStartButton(true);
            SetReadingMode(false);
            SetIsReading(false);
            SetStatus(0);

            ShowMessage(e.Information);
        }

        void _dataTerminalService_OnReaderDataChanged(object sender, ReaderDataEventArgs e)
        {
            // Data events outside the read step are ignored, so stray reader data cannot trigger
            // an upload.
            if (_step != Step.ReadChip) return;

            // User memory is written first, so it is already in the upload file when SaveData
            // appends the measurements and uploads the file.
            if (e.UserMemoryItems.Count > 0)
            {
                SaveUserMemoryData(e.UserMemoryItems);
            }

            SaveData(e);
        }

        /// <summary>
        /// A memory dump ends the read here without any upload: the view only leaves reading mode
        /// and resets the chip.
        /// </summary>
        void _dataTerminalService_OnMemoryDumpChanged(object sender, MemoryDumpEventArgs e)
        {
            if (_step != Step.ReadChip) return;

            SetReadingMode(false);
            SetIsReading(false);
            SetStatus(0);
            ResetChip();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The flag gates EnableStartButton and EnableRegisterButton; nothing else in this view
        /// reads it.
        /// </summary>
        private void SetIsReading(bool reading)
        {
            _isReading = reading;
        }

        /// <summary>
        /// Reader events may arrive on a non-UI thread; each helper below marshals itself onto the
        /// UI thread with Invoke before touching controls.
        /// </summary>
        private delegate void ReaderConnectedDelegate(bool connected);
        /// <summary>
        /// Also stores _readerConnected, so later translations keep the matching status text.
        /// </summary>
        private void ReaderConnected(bool connected)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the update.
                Invoke(new ReaderConnectedDelegate(ReaderConnected), new object[] { connected });
            }
            else
            {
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
        }

        private delegate void ChipConnectedDelegate(string serial);
        /// <summary>
        /// A null, empty or whitespace serial shows the not-recognized text instead of the serial.
        /// </summary>
        private void ChipConnected(string serial)
        {
            if (InvokeRequired)
            {
                Invoke(new ChipConnectedDelegate(ChipConnected), new object[] { serial });
            }
            else
            {
                if (String.IsNullOrWhiteSpace(serial))
                {
                    lblChip.Text = Resources.Chip_NotRecognized;
                }
                else
                {
                    lblChip.Text = serial;
                }
            }
        }

        private delegate void SetMousePointerDelegate(Cursor cursor);
        /// <summary>
        /// Used to show the wait cursor while a read or dump is prepared and to restore the default
        /// cursor afterwards.
        /// </summary>
        private void SetMousePointer(Cursor cursor)
        {
            if (InvokeRequired)
            {
                Invoke(new SetMousePointerDelegate(SetMousePointer), new object[] { cursor });
            }
            else
            {
                Cursor.Current = cursor;
            }
        }

        private delegate void ResetChipDelegate();
        /// <summary>
        /// Clears all per-chip state so the next chip is checked from scratch, including the
        /// once-only server queries.
        /// </summary>
        private void ResetChip()
        {
            if (InvokeRequired)
            {
                Invoke(new ResetChipDelegate(ResetChip));
            }
            else
            {
                _currentChipId = "";
                _chipRegistered = false;
                _chipRegisteredQueryDone = false;
                _chipLockedQueryDone = false;
                _chipLocked = false;
                _step = Step.LookForChip;
                _chipInfo = null;
                _activationDate = DateTime.MinValue;
                _testDate = DateTime.MinValue;
                _currentSystemDate = DateTime.MinValue;

                // Restoring the cursor matters when a read or dump ends, because both start with
                // the wait cursor.
                SetMousePointer(Cursors.Default);

                // LockAllButtons respects _isReading, so callers that clear the reading flag first
                // get both buttons disabled.
                LockAllButtons();
            }
        }

        private delegate void LockAllButtonsDelegate();
        /// <summary>
        /// Both buttons go through the guarded setters, so this does nothing while reading.
        /// </summary>
        private void LockAllButtons()
        {
            if (InvokeRequired)
            {
                Invoke(new LockAllButtonsDelegate(LockAllButtons));
            }
            else
            {
                EnableRegisterButton(false);
                EnableStartButton(false);
            }
        }
        
        private delegate void EnableStartButtonDelegate(bool bEnable);
        /// <summary>
        /// Public so that other code can enable start, but the reading guard below still applies.
        /// </summary>
        public void EnableStartButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new EnableStartButtonDelegate(EnableStartButton), new object[] { bEnable });
            }
            else
            {
                // While reading, button state is frozen so force changes cannot enable start or
                // register mid-read.
                if (!_isReading)
                {
                    btnStart.Enabled = bEnable;
                }
            }
        }

        private delegate void EnableRegisterButtonDelegate(bool bEnable);
        public void EnableRegisterButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new EnableRegisterButtonDelegate(EnableRegisterButton), new object[] { bEnable });
            }
            else
            {
                if (!_isReading)
                {
                    btnRegister.Enabled = bEnable;
                }
            }
        }

        private delegate bool ShowMessageWithResultForDumpDelegate(int messageNumber, string file = "");
        /// <summary>
        /// The file argument is used only by the second message.
        /// </summary>
        public bool ShowMessageWithResultForDump(int messageNumber, string file = "")
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new ShowMessageWithResultForDumpDelegate(ShowMessageWithResultForDump), new object[] { messageNumber, file });
            }

            if (messageNumber == 1)
            {
                // With an OK-only box the result is never Yes, so this always returns false.
                return MessageBox.Show(Resources.Terminal_MemoryDumpMustBeDone, Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk) == DialogResult.Yes;
            }

            // Any number other than 1 shows the dump-done text with the file formatted in; like
            // the first message, this box has only an OK button.
            return MessageBox.Show(string.Format(Resources.Terminal_MemoryDumpHasBeenDone, file), Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk) == DialogResult.Yes;
        }

        private delegate void ShowMessageDelegate(string message);
        public void ShowMessage(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new ShowMessageDelegate(ShowMessage), new object[] { message });
            }
            else
            {
                MessageBox.Show(message, Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private delegate bool ShowQuestionDelegate(string cQuestion);
        /// <summary>
        /// Returns true only for Yes and false for No. On the Invoke path, the bool returned on the
        /// UI thread is unboxed.
        /// </summary>
        public bool ShowQuestion(string cQuestion)
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new ShowQuestionDelegate(ShowQuestion), new object[] { cQuestion });
            }

            return MessageBox.Show(cQuestion, Resources.Terminal_Info, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private delegate void ShowErrorDelegate(string error);
        /// <summary>
        /// Same as ShowMessage but with the error icon; the box blocks until it is closed.
        /// </summary>
        public void ShowError(string error)
        {
            if (InvokeRequired)
            {
                Invoke(new ShowErrorDelegate(ShowError), new object[] { error });
            }
            else
            {
                MessageBox.Show(error, Resources.Terminal_Info, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private delegate void SetStatusDelegate(int iValue);
        /// <summary>
        /// Also writes the value as a percent label, so 31 shows as 31%.
        /// </summary>
        public void SetStatus(int iValue)
        {
            if (InvokeRequired)
            {
                Invoke(new SetStatusDelegate(SetStatus), new object[] { iValue });
            }
            else
            {
                // ProgressBar.Value throws if the value is outside its range.
                progressBar.Value = iValue;
                progressBar.Refresh();
                lblStatus.Text = iValue + "%";
            }
        }

        private delegate void SetReadingModeDelegate(bool bReading);
        /// <summary>
        /// Progress is zeroed both when entering and when leaving reading mode.
        /// </summary>
        public void SetReadingMode(bool bReading)
        {
            if (InvokeRequired)
            {
                Invoke(new SetReadingModeDelegate(SetReadingMode), new object[] { bReading });
            }
            else
            {
                lblComment.Visible = bReading;
                lblStatus.Visible = bReading;

                progressBar.Value = 0;
                progressBar.Visible = bReading;

                // Other views are told about reading mode through the event aggregator.
                this.Send(MessageType.SetReading, new KeyValuePair<string, object>("reading", bReading));

                // Repaints the control after the visibility changes.
                Invalidate();
            }
        }

        private delegate void SetCommandTextDelegate(string cCommand, int iForceValue);
        public void SetCommandText(string cCommand, int iForceValue)
        {
            if (InvokeRequired)
            {
                Invoke(new SetCommandTextDelegate(SetCommandText), new object[] { cCommand, iForceValue });
            }
            else
            {
                // The ranges below are separate ifs that don't overlap, so a negative value
                // matches none of them and changes nothing but _currentForce.
                _currentForce = iForceValue;

                // Force ranges match those in the field force handler: below 25 red, 25 to 59
                // orange, 60 to 89 orange with a warning, 90 and above green. Only the lower
                // ranges disable start.
                if (iForceValue == 0)
                {
                    panelCommands.BackColor = Color.FromArgb(100, Color.Red);

                    // Start is disabled by writing the control directly, which bypasses the
                    // _isReading guard in EnableStartButton.
                    btnStart.Enabled = false;
                    lblComment.Visible = false;
                    lblStatus.Visible = false;
                    progressBar.Visible = false;
                    lblCommands.Text = Resources.Terminal_LoadBraces;
                }

                if (iForceValue > 0 && iForceValue < 25)
                {
                    panelCommands.BackColor = Color.FromArgb(100, Color.Red);

                    btnStart.Enabled = false;
                    lblComment.Visible = false;
                    lblStatus.Visible = false;
                    progressBar.Visible = false;
                    lblCommands.Text = Resources.Terminal_CheckBracesPosition;
                }

                if (iForceValue >= 25 && iForceValue < 60)
                {
                    panelCommands.BackColor = Color.FromArgb(100, Color.Orange);

                    btnStart.Enabled = false;
                    lblComment.Visible = false;
                    lblStatus.Visible = false;
                    progressBar.Visible = false;
                    lblCommands.Text = Resources.Terminal_CheckBracesPosition;
                }

                // From 60 up, only the color and text change; enabling start is left to the field
                // force handler.
                if (iForceValue >= 60 && iForceValue < 90)
                {
                    panelCommands.BackColor = Color.FromArgb(100, Color.Orange);
                    lblCommands.Text = Resources.Terminal_BracesPositionNotPerfect;
                }

                if (iForceValue >= 90)
                {
                    panelCommands.BackColor = Color.FromArgb(100, Color.Green);
                    lblCommands.Text = Resources.Terminal_BracesPositioned;
                }
            }
        }

        private delegate void ViewRegisterButtonDelegate(bool bEnable);
        /// <summary>
        /// Controls visibility only; EnableRegisterButton decides whether a visible button can be
        /// clicked.
        /// </summary>
        public void ViewRegisterButton(bool bEnable)
        {
            if (InvokeRequired)
            {
                Invoke(new ViewRegisterButtonDelegate(ViewRegisterButton), new object[] { bEnable });
            }
            else
            {
                btnRegister.Visible = bEnable;
            }
        }

        private delegate void SetFieldForceDelegate(decimal force);
        public void SetFieldForce(decimal force)
        {
            if (InvokeRequired)
            {
                Invoke(new SetFieldForceDelegate(SetFieldForce), new object[] { force });
            }
            else
            {
                //set gauge
                slideGauge.Value = (float)force;

                // The gauge uses its own thresholds, turning green from 75, unlike the command
                // panel which turns green from 90.
                if (force >= 0 && force < 25)
                {
                    // A negative force matches none of the color ranges, so the gauge keeps its
                    // previous color.
                    slideGauge.ShadowColor = Color.Red;
                }

                if (force >= 25 && force < 75)
                {
                    slideGauge.ShadowColor = Color.Orange;
                }

                //chip found
                if (force >= 75)
                {
                    slideGauge.ShadowColor = Color.Green;
                }
            }
        } // SetFieldForce

        #endregion

        #region Operations

        /// <summary>
        /// Same as ReadData but requests a full memory dump and skips the age and lock checks.
        /// </summary>
        public void DoMemoryDump()
        {
            //start wait cursor
            SetMousePointer(Cursors.WaitCursor);

            // Progress is reset before the server lookup, so a refused chip leaves the bar at 0.
            SetStatus(0);

            // The step is set before the server lookup; an unknown chip goes back to LookForChip
            // through ResetChip.
            _step = Step.ReadChip;

            //Check if chip exists
            var chip = _communicationService.GetChipBySerial(_currentChipId);

            if (chip != null)
            {
                // Buttons are locked before the reading flag is set, because once it is set the
                // guarded setters ignore the lock.
                LockAllButtons();
                SetIsReading(true);
                SetReadingMode(true);

                //Get systemdate for processing read data
                _currentSystemDate = _communicationService.GetCurrentSystemDate();

                //Create memory dump
                _dataTerminalService.ReadData(true);
            }
            else
            {
                ShowError(Resources.Err_Terminal_UnknownChip);
                ResetChip();
            }
        } // DoMemoryDump

        /// <summary>
        /// Asks whether to assign a patient, optionally picks one in a dialog, creates the chip on
        /// the server with the dates read during registration, then starts a read.
        /// </summary>
        private void ShowRegisterChip(string chipSerial)
        {
            var clientGuid = Guid.Empty;
            var question = Resources.Chip_Question_AssignToPatient;

            if (ShowQuestion(question))
            {
                // The form is resolved from the Ninject kernel, and the connection is copied from
                // the parent form before the dialog opens.
                var frmCustomerSearch = _kernel.Get<FrmPatient>();
                frmCustomerSearch.SetTechVersion(false);
                // Assumes the parent form is FrmMain; any other parent throws an
                // InvalidCastException.
                frmCustomerSearch.CurrentConnection = ((FrmMain)ParentForm).CurrentConnection;

                if (frmCustomerSearch.ShowDialog() == DialogResult.OK)
                {
                    // Only an OK result yields a client id; otherwise clientGuid stays Guid.Empty.
                    clientGuid = frmCustomerSearch.GetSelectedClientId();
                }
            }

            // The chip is created on the server even when the patient question is declined or the
            // dialog is cancelled, with an empty client id.
            _communicationService.CreateChip(_currentChipId, clientGuid, _activationDate, _testDate, Guid.Empty, "");

            ShowMessage(string.Format(Resources.Chip_ChipCreatedOnServer, _currentChipId));

            // The read runs straight away, so registration ends in the normal server checks and
            // read of the new chip.
            ReadData();
        }

        /// <summary>
        /// Checks the server record before reading: chips that are missing, activated more than two
        /// years ago or locked are refused. Otherwise the reader starts a normal read, whose data
        /// comes back through the reader data handler.
        /// </summary>
        private void ReadData()
        {
            //start wait cursor
            SetMousePointer(Cursors.WaitCursor);

            SetStatus(0);

            _step = Step.ReadChip;

            //Check if chip exists
            var chip = _communicationService.GetChipBySerial(_currentChipId);

            if (chip != null)
            {
                var activationDate = chip.ActivationDate;

                //chip ActivationDate not older than 2 Years
                if (activationDate.AddYears(2) < DateTime.UtcNow)
                {
                    // Example: a chip activated 25 months ago is refused, because its activation
                    // date plus two years lies in the past.
                    SetMousePointer(Cursors.Default);
                    ShowError(string.Format(Resources.Err_Chip_TooOld, chip.ActivationDate.ToShortDateString()));
                    ResetChip();
                    SetIsReading(false);
                    SetReadingMode(false);
                    return;
                }
                else if (chip.Locked)
                {
                    SetMousePointer(Cursors.Default);
                    ShowError(Resources.Err_Chip_TreatmentFinished);
                    ResetChip();
                    SetIsReading(false);
                    SetReadingMode(false);
                    return;
                }
                else
                {
                    // Buttons are locked before the reading flag is set, as in DoMemoryDump.
                    LockAllButtons();
                    SetIsReading(true);
                    SetReadingMode(true);

                    //Get systemdate for processing read data
                    _currentSystemDate = _communicationService.GetCurrentSystemDate();

                    //Read Data from chip
                    _dataTerminalService.ReadData(false);
                }
            }
            else
            {
                ShowError(Resources.Error_Unknown_Chip);
                ResetChip();
            }
        }

        private void SaveData(ReaderDataEventArgs readerDataEventArgs)
        {
            //Save chip info in database
            try
            {
                // Chip diagnostics are logged to the server first. Any failure is only written to
                // debug output, so measurement handling goes on.
                var chipInfo = new ChipLogInfo()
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

                // Logged under _currentChipId, not under a serial taken from the event.
                _communicationService.LogChipInfo(_currentChipId, chipInfo);
            }
            catch (Exception ex)
            {
                //for diagnostic info
                Debug.Print(ex.ToString());
            }

            if (readerDataEventArgs.Items.Count > 0) //Count of data items
            {
                // Each temperature sample is spaced 15 minutes apart; the negated offset steps the
                // timestamp back in time, e.g. 12:00, 11:45, 11:30 for three temperature items.
                int offset = 15;

                // offset becomes -15, so AddMinutes(offset) steps back 15 minutes and
                // AddMinutes(-offset) steps forward 15.
                offset = offset * -1;

                // The chip has no clock of its own here; all measure dates are derived from the
                // system date fetched when reading started.
                var date = new DateTime(_currentSystemDate.Ticks, DateTimeKind.Utc);

                var items = new List<MeasureItemClient>();

                bool bStoreItem;

                // Items arrive newest-last; reversing makes the walk start at the most recent
                // sample so timestamps count backwards from the server system date.
                readerDataEventArgs.Items.Reverse();

                // Reverse works in place, so the event's own Items list is left reversed after
                // this method.
                foreach (var item in readerDataEventArgs.Items)
                {
                    bStoreItem = true;

                    var measureItem = new MeasureItemClient();

                    // Each item takes the running timestamp before the clock is moved below.
                    measureItem.MeasureDate = date;
                    measureItem.Data = item.Value;
                    measureItem.IsVoltage = item.IsVoltage;

                    if (!measureItem.IsVoltage)
                    {
                        //Umrechung erfolgt beim Upload
                        measureItem.Data = (measureItem.Data);
                    }

                    //Filter löten off line issues - max and min are not allowed for temperatures
                    if (!item.IsVoltage && (item.Value == -100))
                    {
                        // A temperature value of -100 is dropped; voltage items are always kept.
                        bStoreItem = false;
                    }

                    if (bStoreItem)
                    {
                        //Insert items
                        items.Add(measureItem);
                    }
                    else
                    {
                        //ignore item; only the unused places after the newest sample take no time
                        if (!items.Exists(i => !i.IsVoltage))
                            date = date.AddMinutes(-offset);
                        // Before any temperature has been stored, the forward step cancels the
                        // backward step below, so leading -100 values take no time. Example from
                        // 12:00 with -100, 20, -100, 21: 20 is stored at 12:00 and 21 at 11:30,
                        // because the second -100 uses up the 11:45 slot.
                        measureItem.MeasureDate = date;
                    }

                    // Only temperature items advance the clock, so a voltage item shares the
                    // timestamp of the temperature item that follows it in the reversed list.
                    if (!measureItem.IsVoltage)
                        date = date.AddMinutes(offset);
                }

                try
                {
                    // Same file steps as SaveUserMemoryData, keyed on the current chip id.
                    IoHelper.CreateUploadFile(_currentChipId);
                    // The upload file is created before saving so that user memory data written
                    // earlier for the same chip ends up in the same file.
                    IoHelper.Save(_currentChipId, items);

                    var fileName = IoHelper.GetUploadFileName(_currentChipId);

                    // Upload and analysis must both return true before the chip pointer is set.
                    // The pointer set then finishes in the first-pointer handler, which ends the
                    // read.
                    if (_communicationService.UploadChipData(_currentChipId, fileName))
                    {
                        if (_communicationService.AnalyzeChipData(_currentChipId))
                        {
                            //Delete old data
                            _dataTerminalService.SetPointer(readerDataEventArgs.FirstPointer, readerDataEventArgs.NextPointer);
                        }
                        else
                        {
                            // Every failure branch shows the same error and leaves reading mode
                            // without setting the pointer.
                            ShowError(Resources.Err_Save);

                            SetReadingMode(false);
                            SetIsReading(false);
                            SetStatus(0);
                            ResetChip();
                        }
                    }
                    else
                    {
                        ShowError(Resources.Err_Save);

                        SetReadingMode(false);
                        SetIsReading(false);
                        SetStatus(0);
                        ResetChip();
                    }
                }
                catch
                {
                    // Exceptions from file creation, saving, upload or analysis all end up here.
                    ShowError(Resources.Err_Save);

                    SetReadingMode(false);
                    SetIsReading(false);
                    SetStatus(0);
                    ResetChip();
                }
            }
            else
            {
                //No data was measured.
                ShowMessage(Resources.Chip_NoDataAvailable);

                //Notify updates and tasks completion
                SetReadingMode(false);
                // With no items there is nothing to upload, and no pointer is set, so the chip
                // data stays as it was.
                SetIsReading(false);
                SetStatus(0);
                ResetChip();
            }
        }

        /// <summary>
        /// Failures while saving user memory are swallowed so the measurement upload can still go
        /// ahead.
        /// </summary>
        private void SaveUserMemoryData(List<string> userMemoryItems)
        {
            try
            {
                // Any failure here is swallowed, so SaveData still runs for the same chip.
                IoHelper.CreateUploadFile(_currentChipId);
                IoHelper.SaveUserMemory(_currentChipId, userMemoryItems);
            }
            catch
            {
                //unable to save!
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Starts the registration chain; everything else happens in the word read handler.
        /// </summary>
        private void btnRegister_Click(object sender, EventArgs e)
        {
            // The step must be set before the read request, so that the CheckOEM reply passes the
            // step check in the word read handler.
            _step = Step.RegisterChip;
            _dataTerminalService.ReadWord("CheckOEM", 5);
        } // btnRegister_Click

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Runs on the UI thread, so the server lookups in ReadData block the view until they
            // return.
            ReadData();
        }

        #endregion

        #region IView 

        /// <summary>
        /// Handlers are attached only while the view is active and must be detached in Deactivate
        /// in the same set, otherwise events would be handled twice after reactivation.
        /// </summary>
        public void Activate()
        {
            // Handlers that are never detached here would fire again on each reactivation.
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
            _dataTerminalService.OnFirstPointerSet += _dataTerminalService_OnFirstPointerSet;

            //Make invisible
            lblStatus.Visible = false;

            // Starts the reader only when it is not already running; Deactivate detaches the
            // handlers but leaves the reader running.
            if (!_dataTerminalService.IsReaderRunning())
                _dataTerminalService.StartReader();
        }

        /// <summary>
        /// Mirror of Activate: every handler added there is removed here.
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
            _dataTerminalService.OnFirstPointerSet -= _dataTerminalService_OnFirstPointerSet;
        }

        #endregion
    }
}
