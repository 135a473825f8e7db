/*
 * Writes one word to the chip and reports the outcome through WordWritten, with a flag that is
 * true on failure and false on success. SetPayloadAndType prepares the address and data before
 * entry, and Enter restarts at the write. Execute sends the write while the in-queue is empty and
 * _step is WriteWord. Handle moves _step to Done on success, after which one success report is
 * made and the state rests at Idle. Giving up also leaves the machine in this state, at Idle,
 * until Enter runs again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Properties;
using TheraMon2Client.DataTerminal.Reader;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    public class WriteWordState : IState
    {
        /// <summary>
        /// Current step. Idle means the outcome has already been reported.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Address byte followed by the data. This is the same list object the caller passed to
        /// SetPayloadAndType.
        /// </summary>
        private List<byte> _payload;
        private string _type;
        private byte _address;
        private static WriteWordState _instance;
        private int _retryLimit;

        public static WriteWordState Instance
        {
            // Created on first access and reused, so the payload, type and address persist across
            // visits until they are replaced.
            get { return _instance ?? (_instance = new WriteWordState()); }
        }
        public WriteWordState()
        {
            _step = Step.WriteWord;
            _payload = new List<byte>();
            _type = "";
            _address = 0x00;
            // Int32.Parse throws if ReaderRetryLimit is missing or is not an integer.
            _retryLimit = Int32.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        /// <summary>
        /// Keeps the caller's list by reference and inserts the address at index 0, so the caller's
        /// list changes, and reusing it prefixes the address twice. For example, address 0x02 with
        /// {0x10, 0x20} sends {0x02, 0x10, 0x20}. Enter does not reset the payload, so call this
        /// before entering.
        /// </summary>
        public void SetPayloadAndType(List<byte> payload, string type, byte address)
        {
            _type = type;
            _address = address;
            _payload = payload;
            _payload.Insert(0,_address);
        }

        public void Enter(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            _step = Step.WriteWord;
            trc.CurrentCommandHandled();
        }

        public void Execute(ICommand command)
        {
            var trc = command as TheramonReaderCommand;
            trc.SetStatusMessage(Resources.Reader_ConnectedTo + ": " + trc.ConnectedPort);

            if (!trc.Reader.PortOpen)
            {
                trc.ChangeState(LookForReaderState.Instance);
                return;
            }

            if (trc.Reader.InQueue == 0)
            {

                // A failed write leaves _step at WriteWord, so the next poll with an empty
                // in-queue resends the same payload.
                if (_step == Step.WriteWord)
                {
                    var readerCommand = new ReaderCommand(CommandType.WRITE_SINGLE_WORD, _payload);
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.Idle)
                {
                    trc.CurrentCommandHandled();
                }
                else if (_step == Step.Done)
                {
                    // Idle is set first so that later polls only mark commands handled, and
                    // WordWritten(false) is raised once per entry.
                    _step = Step.Idle;
                    trc.CurrentCommandHandled();
                    trc.WordWritten(_type, false);
                }
                else
                {
                    trc.CurrentCommandHandled();
                    trc.WordWritten(_type, true);
                }
            }
            else
            {
                if (!trc.Reader.PortOpen)
                {
                    trc.ChangeState(LookForReaderState.Instance);
                    return;
                }

                // While replies are queued, the next queued command is pushed only after more than
                // 10 polls, and then the count starts over.
                trc.QueueCounter.Increase();
                if (trc.QueueCounter.Value > 10)
                {
                    trc.SendNextQueuedCommand();
                    trc.QueueCounter.Reset();
                }
            }
        }

        public void Handle(ICommand command, ReaderCommand readerCommand)
        {
            var trc = command as TheramonReaderCommand;

            if (!trc.Reader.PortOpen)
            {
                trc.ChangeState(LookForReaderState.Instance);
                return;
            }

            if (readerCommand.Command == CommandType.WRITE_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    trc.RetryCounter.Reset();
                    _step = Step.Done;
                }
                else
                {
                    trc.RetryCounter.Increase();
                    // Up to limit + 1 attempts are made. On giving up, failure is reported once
                    // and the state rests until the next request.
                    if (trc.RetryCounter.Value > _retryLimit)
                    {
                        trc.RetryCounter.Reset();
                        _step = Step.Idle;
                        // The chip record is reset and reported again through ChipPresent before
                        // the failure is reported.
                        trc.CurrentChip.Reset();
                        trc.ChipPresent(trc.CurrentChip.Number, trc.CurrentChip.PointerMismatch,
                            trc.CurrentChip);
                        trc.WordWritten(_type, true);
                    }
                }
                trc.CurrentCommandHandled();
            }
            else
            {
                // Other reply types count as a failed write. Only ERR_READER_LOST leaves this
                // state, for reader discovery.
                trc.WordWritten(_type, true);
                if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                {
                    trc.ChangeState(LookForReaderState.Instance);
                }
            }
        }

        public void Exit(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            // Parks the state at Idle and drops queued reader commands. The next Enter starts the
            // write again.
            _step = Step.Idle;
            trc.ClearQueue();
        }

        private enum Step
        {
            WriteWord,
            Done,
            Idle
        }
    }
}
