using System.Configuration;
using TheraMon2Client.DataTerminal.Helpers;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Reader;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.Properties;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    /// <summary>
    /// Locks one chip word at the address set beforehand. Locked(type, false) means success and
    /// true means failure.
    /// </summary>
    public class LockWordState : IState
    {
        private enum Step
        {
            LockWord,
            Done,
            Idle
        }

        private Step _step;
        private string _type;
        private byte _address;
        private int _retryLimit;
        private static LockWordState _instance;

        /// <summary>
        /// A singleton: SetAddressAndType must be called before each entry, or the previous address
        /// and type are reused.
        /// </summary>
        public static LockWordState Instance => _instance ?? (_instance = new LockWordState());

        public LockWordState()
        {
            _step = Step.LockWord;
            _type = "";
            _address = 0;
            _retryLimit = int.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        public void SetAddressAndType(string type, byte address)
        {
            _type = type;
            _address = address;
        }

        #region IState Members

        public void Enter(ICommand command)
        {
            var c = command as TheramonReaderCommand;
            _step = Step.LockWord;
            c.CurrentCommandHandled();
        }

        public void Execute(ICommand command)
        {
            var c = command as TheramonReaderCommand;
            c.SetStatusMessage(Resources.Reader_ConnectedTo + ": " + c.ConnectedPort);
            // check if port still open, if not change to the looking for reader state
            if (!c.Reader.PortOpen)
            {
                c.ChangeState(LookForReaderState.Instance);
                return;
            }

            if (c.Reader.InQueue == 0)
            {
                // The lock command is resent on every idle tick while the step stays LockWord, so
                // a failed reply leads to a retry.
                if (_step == Step.LockWord)
                {
                    var cmd = new ReaderCommand(CommandType.LOCK_SINGLE_WORD, new System.Collections.Generic.List<byte> { _address});
                    c.SendCommand(cmd);
                    return;
                }
                if (_step == Step.Idle)
                {
                    c.CurrentCommandHandled();
                    return;
                }

                if (_step == Step.Done)
                {
                    // Switching to Idle first makes the success report fire only once.
                    _step = Step.Idle;
                    c.CurrentCommandHandled();
                    c.Locked(_type, false);
                    return;
                }

                // Reached only for steps with no branch above, and reports failure.
                c.CurrentCommandHandled();
                c.Locked(_type, true);
                return;
            }
            else
            {
                // check if port still open, if not change to the looking for reader state
                if (!c.Reader.PortOpen)
                {
                    c.ChangeState(LookForReaderState.Instance);
                    return;
                }
                //Check for broken queue: if one command gets stuck discard it and handle next command in queue
                c.QueueCounter.Increase();
                // More than 10 ticks with a pending queue counts as a stuck command and forces the
                // next one out.
                if (c.QueueCounter.Value > 10)
                {
                    c.SendNextQueuedCommand();
                    c.QueueCounter.Reset();
                }
            }
        }

        public void Handle(ICommand command, ReaderCommand readerCommand)
        {
            var c = command as TheramonReaderCommand;
            // check if port still open, if not change to the looking for reader state
            if (!c.Reader.PortOpen)
            {
                c.ChangeState(LookForReaderState.Instance);
                return;
            }

            if (readerCommand.Command == CommandType.LOCK_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    c.RetryCounter.Reset();
                    _step = Step.Done;
                }
                else
                {
                    c.RetryCounter.Increase();
                    // After the retry limit is exceeded the counter is reset, so a later lock
                    // attempt starts fresh, and the state rests until the next request.
                    if (c.RetryCounter.Value > _retryLimit)
                    {
                        c.RetryCounter.Reset();
                        _step = Step.Idle;
                        c.CurrentChip.Reset();
                        c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                        c.Locked(_type, true);
                    }
                }
                c.CurrentCommandHandled();
                return;
            }

            //fall through
            c.Locked(_type, true);

            // Modifications to manage errors during data test to regenerate port connection.
            if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                c.ChangeState(LookForReaderState.Instance);
        }

        public void Exit(ICommand command)
        {
            var c = command as TheramonReaderCommand;
            _step = Step.Idle;
            c.ClearQueue();
        }

        #endregion
    }
}
