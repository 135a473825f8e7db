/*
 * Writes one word to the chip, then locks it, and reports the outcome through WordWrittenAndLocked
 * with a flag that is true on failure and false on success. SetPayloadAndType prepares the address
 * and data before entry, and Enter restarts at the write. Repeated calls to Execute send the
 * command for the current _step while the reader's in-queue is empty, and Handle advances _step
 * from each reply. Giving up does not change state: _step becomes Idle, and polls then only mark
 * commands handled until Enter runs again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Properties;
using TheraMon2Client.DataTerminal.Reader;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    public class WriteAndLockWordState : IState
    {
        /// <summary>
        /// Current step. Idle is the resting step after success has been reported or retries are
        /// exhausted.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Address byte followed by the data. This is the same list object that was passed to
        /// SetPayloadAndType.
        /// </summary>
        private List<byte> _payload;
        /// <summary>
        /// Label passed back unchanged in every WordWrittenAndLocked report.
        /// </summary>
        private string _type;
        /// <summary>
        /// Word address, used both as the first byte of the write payload and as the only byte of
        /// the lock command.
        /// </summary>
        private byte _address;
        private static WriteAndLockWordState _instance;
        private int _retryLimit;

        public static WriteAndLockWordState Instance
        {
            // Created on first access and reused, so the payload, type and address persist across
            // visits until they are replaced.
            get { return _instance ?? (_instance = new WriteAndLockWordState()); }
        }

        public WriteAndLockWordState()
        {
            _step = Step.WriteWord;
            _payload = new List<byte>();
            _type = "";
            _address = 0x00;
            // Int32.Parse throws if ReaderRetryLimit is missing or is not an integer.
            _retryLimit = Int32.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        /// <summary>
        /// Keeps the caller's list by reference and inserts the address at its front, so the
        /// caller's list is modified, and passing the same list twice prefixes the address twice.
        /// For example, {0xAB, 0xCD} with address 0x05 becomes {0x05, 0xAB, 0xCD}. Enter does not
        /// touch the payload, so call this before entering.
        /// </summary>
        public void SetPayloadAndType(List<byte> payload, string type, byte address)
        {
            _type = type;
            _address = address;
            _payload = payload;
            _payload.Insert(0, _address);
        }

        public void Enter(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            // Each entry starts at the write, using whatever payload was last set.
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

            // A failed reply leaves _step unchanged, so the next poll with an empty in-queue
            // resends the same command. The address is not inserted again, because that happened
            // once in SetPayloadAndType.
            if (trc.Reader.InQueue == 0)
            {

                if (_step == Step.WriteWord)
                {
                    var readerCommand = new ReaderCommand(CommandType.WRITE_SINGLE_WORD, _payload);
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.Lock)
                {
                    var readerCommand = new ReaderCommand(CommandType.LOCK_SINGLE_WORD, new List<byte> { _address });
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.Idle)
                {
                    trc.CurrentCommandHandled();
                }
                else if (_step == Step.Done)
                {
                    // Switching to Idle before reporting makes the success event fire only once,
                    // because later polls fall into the Idle branch.
                    _step = Step.Idle;
                    trc.CurrentCommandHandled();
                    trc.WordWrittenAndLocked(_type, false);
                }
                else
                {
                    trc.CurrentCommandHandled();
                    trc.WordWrittenAndLocked(_type, true);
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
                    _step = Step.Lock;
                }
                else
                {
                    trc.RetryCounter.Increase();
                    // Up to limit + 1 write attempts are made. On giving up, failure is reported
                    // once and the state rests until the next request.
                    if (trc.RetryCounter.Value > _retryLimit)
                    {
                        trc.RetryCounter.Reset();
                        _step = Step.Idle;
                        trc.CurrentChip.Reset();
                        trc.ChipPresent(trc.CurrentChip.Number, trc.CurrentChip.PointerMismatch,
                            trc.CurrentChip);
                        trc.WordWrittenAndLocked(_type, true);
                    }
                }
                trc.CurrentCommandHandled();

            }
            else if (readerCommand.Command == CommandType.LOCK_SINGLE_WORD)
            {
                // Lock failures use the same limit and shared counter as the write. A successful
                // write has reset that counter, so the lock gets its own full set of attempts.
                if (readerCommand.Result == CommandResult.OK)
                {
                    trc.RetryCounter.Reset();
                    _step = Step.Done;
                }
                else
                {
                    trc.RetryCounter.Increase();
                    if (trc.RetryCounter.Value > _retryLimit)
                    {
                        trc.RetryCounter.Reset();
                        _step = Step.Idle;
                        trc.CurrentChip.Reset();
                        trc.ChipPresent(trc.CurrentChip.Number, trc.CurrentChip.PointerMismatch,
                            trc.CurrentChip);
                        trc.WordWrittenAndLocked(_type, true);
                    }
                }
                trc.CurrentCommandHandled();
            }
            else
            {
                // Any other reply type is reported as a failure. Only ERR_READER_LOST changes
                // state, and otherwise _step is left as it was.
                trc.WordWrittenAndLocked(_type, true);
                if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                {
                    trc.ChangeState(LookForReaderState.Instance);
                }
            }
        }

        public void Exit(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            // Parks the state at Idle and drops queued reader commands. The next Enter sets the
            // write step again.
            _step = Step.Idle;
            trc.ClearQueue();
        }

        private enum Step
        {
            WriteWord,
            Lock,
            Done,
            Idle
        }
    }
}
