/*
 * Connects a serial RFID reader to a state machine and passes results on to the rest of the client
 * as events. Assigning the Reader property hooks the reader's events, so every response runs
 * through ReaderTools.CheckCommandResponse, is stored as CurrentReaderCommand and goes to the
 * current state's Handle while the port is open. States drive the reader back through SendCommand,
 * SendNextQueuedCommand and ClearQueue, which switch to LookForReaderState when the port is
 * closed. States also report results through the internal notification methods, which wrap the
 * data in event arguments and raise the matching public event. The counters, CurrentChip and port
 * strings are public shared state for the states, and LanguageChanged messages from the event
 * aggregator are passed on to the reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TheraMon2Client.DataTerminal.Helpers;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.Properties;
using TheraMon2Client.DataTerminal.Reader;
using TheraMon2Client.DataTerminal.StateMachine.States;
using TheraMon2Client.EventAggregator;

namespace TheraMon2Client.DataTerminal.StateMachine
{
    /// <summary>
    /// Sits between one Reader instance and the states: it receives the reader's responses and
    /// gives states methods to send commands and raise events.
    /// </summary>
    public class TheramonReaderCommand : CommandBase
    {
        #region Delegates

        /// <summary>
        /// Signature for StateMessage, whose arguments carry a single text message.
        /// </summary>
        public delegate void StateMessageHandler(object sender, StateMessageEventArgs e);

        #endregion

        #region Events

        /// <summary>
        /// Raised only through OnStateMessage.
        /// </summary>
        public event StateMessageHandler StateMessage;

        #endregion

        /// <summary>
        /// The reader is set through the Reader property rather than the field, so its response and
        /// message handlers are attached before the constructor returns.
        /// </summary>
        public TheramonReaderCommand(Reader.Reader reader)
        {

            Reader = reader;

            CurrentChip = new ChipInfo();
            CommandCounter = new ResetableCounter(100);
            QueueCounter = new ResetableCounter();
            RetryCounter = new ResetableCounter();

            // The port fields start as empty strings and an empty list rather than null.
            ConnectedPort = "";
            PortTrying = "";
            Ports = new List<string>();

            // Language changes arrive through the event aggregator and are handled by
            // ChangeLanguage.
            this.Subscribe(MessageType.LanguageChanged, ChangeLanguage);

        }

        /// <summary>
        /// Passes the string stored under the "language" key of the message to the reader.
        /// </summary>
        private void ChangeLanguage(EventMessage message)
        {
            // _reader can be replaced or cleared through the Reader property after construction,
            // hence the check.
            if(_reader!=null)
            {
                _reader.SetLanguage(message.GetValue<String>("language"));
            }
        }

        public ResetableCounter CommandCounter;

        public ResetableCounter QueueCounter;

        public ResetableCounter RetryCounter;

        /// <summary>
        /// Reset in place by ResetChip; this class never replaces the instance.
        /// </summary>
        public ChipInfo CurrentChip;

        public string ConnectedPort { get; set; }

        public string PortTrying { get; set; }

        public List<string> Ports { get; set; }

        /// <summary>
        /// Holds the command last sent by SendCommand until the checked response replaces it. It is
        /// cleared by CurrentCommandHandled, or by the response handler when the port is closed or
        /// the reader is lost.
        /// </summary>
        public ReaderCommand CurrentReaderCommand{ get; set; }

        internal int TemperatureBitlen = 12;

        internal decimal Voltage = 2.5m;

        private Reader.Reader _reader;

        /// <summary>
        /// A replacement reader takes over the handlers, so its responses reach the states and the
        /// old reader's no longer do.
        /// </summary>
        public Reader.Reader Reader
        {
            get { return _reader; }
            set
            {
                // Detaches from the old reader first, so that it can no longer call into this
                // command once replaced; assigning null leaves no reader attached.
                if (_reader != null)
                {
                    _reader.ReaderResponse -= ReaderReaderResponse;
                    _reader.ReaderMessage -= ReaderReaderMessage;
                }

                _reader = value;
                if (_reader != null)
                {
                    _reader.ReaderResponse += ReaderReaderResponse;
                    _reader.ReaderMessage += ReaderReaderMessage;
                }
            }
        }

        /// <summary>
        /// Publishes the text through the event aggregator as a ReaderMessage under the key
        /// "message".
        /// </summary>
        internal void SetStatusMessage(string message)
        {
            this.Send(MessageType.ReaderMessage,new KeyValuePair<string, object>("message", message));
        }

        /// <summary>
        /// Runs for each response the attached reader raises and sends it to the current state.
        /// </summary>
        private void ReaderReaderResponse(object source, ReaderResponseEventArgs e)
        {
            ReaderCommand checkedCommand = e.Command;

            // Passed by ref so the check may substitute a different command object; later code
            // must use checkedCommand, not e.Command, except for the ERR_READER_LOST test below,
            // which reads the unchecked result.
            ReaderTools.CheckCommandResponse(ref checkedCommand);

            CurrentReaderCommand = checkedCommand;
            
            // Only the current state sees the response, and only while the port is open and the
            // reader is not reported lost; in any other case the current command is dropped, so no
            // stale command stays behind.
            if (_reader.PortOpen && e.Command.Result != CommandResult.ERR_READER_LOST)
            {

                CurrentState.Handle(this, CurrentReaderCommand);
            }
            else
            {
                CurrentReaderCommand = null;
            }
        }

        private void ReaderReaderMessage(object source, ReaderMessageEventArgs e)
        {
        }

        /// <summary>
        /// States call this when they have finished with a response, which leaves
        /// CurrentReaderCommand empty.
        /// </summary>
        public void CurrentCommandHandled()
        {
            CurrentReaderCommand = null;
        }

        public void ResetChip()
        {
            CurrentChip.Reset();
        }

        /// <summary>
        /// When the port is closed, the state machine goes back to LookForReaderState and nothing
        /// is sent; otherwise the reader sends what it has queued.
        /// </summary>
        public void SendNextQueuedCommand()
        {
            if (!this.Reader.PortOpen)
            {
                ChangeState(LookForReaderState.Instance);
                return;
            }
            _reader.SendQueue();            
        }

        /// <summary>
        /// Passes straight to the reader without checking the port.
        /// </summary>
        public void ClearQueue()
        {
            _reader.ClearQueue();            
        }

        /// <summary>
        /// The outgoing command is recorded before sending, and the response handler later
        /// overwrites it with the checked response. A closed port switches the state instead of
        /// sending.
        /// </summary>
        public void SendCommand(ReaderCommand command)
        {
            if (!this.Reader.PortOpen)
            {
                ChangeState(LookForReaderState.Instance);
                return;
            }
            CurrentReaderCommand = command;
            _reader.SendCommand(command);
        }

        /// <summary>
        /// Copies the chip's values into a ReaderDataChipInfo snapshot and raises
        /// OnChipPresentChanged. ItemCount is taken from ReadItems.Count, so ReadItems must not be
        /// null; the copied fields match ReaderData's and should be kept in step with it.
        /// </summary>
        internal void ChipPresent(string number, bool pointerMismatch,ChipInfo chipInfo)
        {
            ReaderDataChipInfo ci = new ReaderDataChipInfo();
            ci.LastReadingSuccess = chipInfo.LastReadingSuccess;
            ci.Number = chipInfo.Number;
            ci.PointerLowerOriginal = chipInfo.PointerLowerOriginal;
            ci.PointerUpperOriginal = chipInfo.PointerUpperOriginal;
            ci.PointerCurrent = chipInfo.PointerCurrent;
            ci.PointerLower = chipInfo.PointerLower;
            ci.PointerMismatch = chipInfo.PointerMismatch;
            ci.PointerOverflow = chipInfo.PointerOverflow;
            ci.PointerUpper = chipInfo.PointerUpper;
            ci.PointerUsed = chipInfo.PointerUsed;
            ci.SamplingActivated = chipInfo.SamplingActivated;
            ci.TemperatureIncrease = chipInfo.TemperatureIncrease;
            ci.TemperatureOffset = chipInfo.TemperatureOffset;
            ci.TemperatureVoltageCompensation = chipInfo.TemperatureVoltageCompensation;
            ci.UserMemoryItems = chipInfo.UserMemoryItems;
            ci.VoltageIncrease = chipInfo.VoltageIncrease;
            ci.VoltageOffset = chipInfo.VoltageOffset;
            ci.ItemCount = chipInfo.ReadItems.Count;
            OnChipPresentChangedHandler(new ChipPresentEventArgs(number, pointerMismatch, ci));
        }

        /// <summary>
        /// Wraps the measured field force and raises OnFieldForceChanged.
        /// </summary>
        internal void ForceFieldChanged(decimal force)
        {
            OnFieldForceChangedHandler(new FieldForceChangedEventArgs( force));
        }

        /// <summary>
        /// Raises OnWordRead with the bytes read, the word type and the error flag.
        /// </summary>
        internal void WordRead(List<byte> result,string type, bool hasError)
        {
            OnWordReadHandler(new WordReadEventArgs(result , type , hasError ));
        }

        internal void WordWritten(string type, bool hasError)
        {
            OnWordWrittenHandler(new WordWrittenEventArgs(type, hasError));
        }

        /// <summary>
        /// Raises OnWordWrittenAndLocked, using the same argument type as WordWritten.
        /// </summary>
        internal void WordWrittenAndLocked(string typ, bool hasError)
        {
            OnWordWrittenAndLockedHandler(new WordWrittenEventArgs (typ , hasError));
        }

        internal void Activated(bool hasError)
        {
            OnActivatedHandler(new ActivatedEventArgs(hasError));
        }

        /// <summary>
        /// The serial defaults to an empty string when a state does not supply one; the event
        /// arguments take the serial first and then the flag.
        /// </summary>
        internal void FirstPointerSet(bool hasError, string serial = "")
        {
            OnFirstPointerSetHandler(new FirstPointerSetEventArgs (serial , hasError));
        }

        internal void Locked( string type, bool hasError)
        {
            OnLockedHandler(new LockedEventArgs(type , hasError ));
        }

        /// <summary>
        /// Raises OnReaderPresentChanged with the given presence flag.
        /// </summary>
        internal void ReaderPresent(bool isPresent)
        {
            OnReaderPresentChangedHandler(new ReaderPresentEventArgs(isPresent));
        }

        /// <summary>
        /// Builds the same snapshot as ChipPresent, and also passes the chip's ReadItems list, both
        /// pointers and the user memory items into the event arguments.
        /// </summary>
        internal void ReaderData(ChipInfo chipInfo)
        {
            ReaderDataChipInfo ci = new ReaderDataChipInfo();
            ci.LastReadingSuccess = chipInfo.LastReadingSuccess;
            ci.Number = chipInfo.Number;
            ci.PointerLowerOriginal = chipInfo.PointerLowerOriginal;
            ci.PointerUpperOriginal = chipInfo.PointerUpperOriginal;
            ci.PointerCurrent = chipInfo.PointerCurrent;
            ci.PointerLower = chipInfo.PointerLower;
            ci.PointerMismatch = chipInfo.PointerMismatch;
            ci.PointerOverflow = chipInfo.PointerOverflow;
            ci.PointerUpper = chipInfo.PointerUpper;
            ci.PointerUsed = chipInfo.PointerUsed;
            ci.SamplingActivated = chipInfo.SamplingActivated;
            ci.TemperatureIncrease = chipInfo.TemperatureIncrease;
            ci.TemperatureOffset = chipInfo.TemperatureOffset;
            ci.TemperatureVoltageCompensation = chipInfo.TemperatureVoltageCompensation;
            ci.UserMemoryItems = chipInfo.UserMemoryItems;
            ci.VoltageIncrease = chipInfo.VoltageIncrease;
            ci.VoltageOffset = chipInfo.VoltageOffset;
            ci.ItemCount = chipInfo.ReadItems.Count;
            OnReaderDataChangedHandler(new ReaderDataEventArgs(chipInfo.ReadItems,chipInfo.PointerLower,chipInfo.PointerUpper,chipInfo.UserMemoryItems,ci));
        }

        /// <summary>
        /// Forwards the measured items, the pointer range and the two string lists unchanged in a
        /// MemoryDumpEventArgs.
        /// </summary>
        internal void MemoryDump(List<Interfaces.ReaderMeasureItem> items, int firstPointer, int lastPointer,List<string> chipMemoryItems,List<string> memoryDumpItems)
        {
            OnMemoryDumpChangedHandler(new MemoryDumpEventArgs (items ,firstPointer , lastPointer , chipMemoryItems , memoryDumpItems ));
        }

        /// <summary>
        /// Raises OnReaderDataStatusChanged with the items read so far and the total.
        /// </summary>
        internal void ReaderDataStatus(int countRead,int sumRead)
        {
            OnReaderDataStatusChangedHandler(new ReaderDataStatusEventArgs(countRead , sumRead  ));
        }


        /// <summary>
        /// The message argument is always replaced by a localized resource text, so what the caller
        /// passes in never reaches subscribers. For example, FirstPointer_Read_RetryCounterFull
        /// maps to Err_Read_RetryCounterFull, while Unknown and any value not listed map to
        /// Err_Unknown.
        /// </summary>
        internal void ErrorOccured(ReaderError err,string message)
        {
         
            
            switch (err)
            {
                    case ReaderError.FirstPointer_Not_Implemented_Command:message = Resources.Err_FirstPointer_Not_Implemented;break;
                    case ReaderError.FirstPointer_Read_RetryCounterFull:message = Resources.Err_Read_RetryCounterFull;break;
                    case ReaderError.FirstPointer_WriteFailed:message = Resources.Err_FirstPointer_WriteFailed;break;
                    case ReaderError.LookForChip_Not_Implemented_Command:message = Resources.Err_LookForChip_Not_Implemented;break;
                    case ReaderError.ReadChip_Flush_RetryCounterFull:message = Resources.Err_ReadChip_Flush_RetryCounterFull;break;
                    case ReaderError.ReadChip_ForceFieldLow:message = Resources.Err_ReadChip_ForceFieldLow;break;
                    case ReaderError.ReadChip_InventoryFailed:message = Resources.Err_ReadChip_InventoryFailed;break;
                    case ReaderError.ReadChip_Not_Implemented_Command:message = Resources.Err_ReadChip_Not_Implemented_Command;break;
                    case ReaderError.ReadChip_Read_RetryCounterFull:message = Resources.Err_ReadChip_Read_RetryCounterFull;break;
                    case ReaderError.Unknown:message = Resources.Err_Unknown;break;
                    default:
                        message = Resources.Err_Unknown;
                        break;
            }
            OnReaderErrorHandler(new ReaderErrorEventArgs(err, message ));
            
        }

        
        /// <summary>
        /// The arguments are built even when nobody has subscribed, and the event is then raised
        /// only if there is a handler.
        /// </summary>
        internal void OnStateMessage(string message)
        {
            StateMessageEventArgs args = new StateMessageEventArgs(message);
            if (StateMessage != null)
            {
                StateMessage(this, args);
            }
        }

        #region OnFieldForcedChanged
        /// <summary>
        /// Each event below is raised by its protected virtual On...Handler. The handler copies the
        /// delegate into a local before the null check, so an unsubscribe between the check and the
        /// call cannot make the call fail.
        /// </summary>
        public event EventHandler<FieldForceChangedEventArgs> OnFieldForceChanged;

        protected virtual void OnFieldForceChangedHandler(FieldForceChangedEventArgs e)
        {
            EventHandler<FieldForceChangedEventArgs> handler = OnFieldForceChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnReaderError
        /// <summary>
        /// Carries the error code and the localized text chosen in ErrorOccured.
        /// </summary>
        public event EventHandler<ReaderErrorEventArgs> OnReaderError;

        protected virtual void OnReaderErrorHandler(ReaderErrorEventArgs e)
        {
            EventHandler<ReaderErrorEventArgs> handler = OnReaderError;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnChipPresentChanged
        /// <summary>
        /// Fed by ChipPresent with the chip number, the pointer mismatch flag and the snapshot.
        /// </summary>
        public event EventHandler<ChipPresentEventArgs> OnChipPresentChanged;

        protected virtual void OnChipPresentChangedHandler(ChipPresentEventArgs e)
        {
            EventHandler<ChipPresentEventArgs> handler = OnChipPresentChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnReaderPresentChanged
        public event EventHandler<ReaderPresentEventArgs> OnReaderPresentChanged;

        protected virtual void OnReaderPresentChangedHandler(ReaderPresentEventArgs e)
        {
            EventHandler<ReaderPresentEventArgs> handler = OnReaderPresentChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnReaderDataChanged
        /// <summary>
        /// Fed by ReaderData.
        /// </summary>
        public event EventHandler<ReaderDataEventArgs> OnReaderDataChanged;

        protected virtual void OnReaderDataChangedHandler(ReaderDataEventArgs e)
        {
            EventHandler<ReaderDataEventArgs> handler = OnReaderDataChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnMemoryDumpChanged
        public event EventHandler<MemoryDumpEventArgs> OnMemoryDumpChanged;

        protected virtual void OnMemoryDumpChangedHandler(MemoryDumpEventArgs e)
        {
            EventHandler<MemoryDumpEventArgs> handler = OnMemoryDumpChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnReaderDataStatusChanged
        /// <summary>
        /// Fed by ReaderDataStatus with its two counts.
        /// </summary>
        public event EventHandler<ReaderDataStatusEventArgs> OnReaderDataStatusChanged;

        protected virtual void OnReaderDataStatusChangedHandler(ReaderDataStatusEventArgs e)
        {
            EventHandler<ReaderDataStatusEventArgs> handler = OnReaderDataStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnWordRead
        public event EventHandler<WordReadEventArgs> OnWordRead;

        protected virtual void OnWordReadHandler(WordReadEventArgs e)
        {
            EventHandler<WordReadEventArgs> handler = OnWordRead;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnWordWritten
        /// <summary>
        /// Shares WordWrittenEventArgs with OnWordWrittenAndLocked; subscribers can tell the two
        /// apart only by which event fired.
        /// </summary>
        public event EventHandler<WordWrittenEventArgs> OnWordWritten;

        protected virtual void OnWordWrittenHandler(WordWrittenEventArgs e)
        {
            EventHandler<WordWrittenEventArgs> handler = OnWordWritten;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnWordWrittenAndLocked
        public event EventHandler<WordWrittenEventArgs> OnWordWrittenAndLocked;

        protected virtual void OnWordWrittenAndLockedHandler(WordWrittenEventArgs e)
        {
            EventHandler<WordWrittenEventArgs> handler = OnWordWrittenAndLocked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnActivated
        /// <summary>
        /// Fed by Activated with its error flag.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> OnActivated;

        protected virtual void OnActivatedHandler(ActivatedEventArgs e)
        {
            EventHandler<ActivatedEventArgs> handler = OnActivated;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnFirstPointerSet
        /// <summary>
        /// Fed by FirstPointerSet with the serial and the error flag.
        /// </summary>
        public event EventHandler<FirstPointerSetEventArgs> OnFirstPointerSet;

        protected virtual void OnFirstPointerSetHandler(FirstPointerSetEventArgs e)
        {
            EventHandler<FirstPointerSetEventArgs> handler = OnFirstPointerSet;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region OnLocked
        /// <summary>
        /// Fed by Locked with the type and the error flag.
        /// </summary>
        public event EventHandler<LockedEventArgs> OnLocked;

        protected virtual void OnLockedHandler(LockedEventArgs e)
        {
            EventHandler<LockedEventArgs> handler = OnLocked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }

    
}
