namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;

    using TheraMon2Client.DataTerminal.Helpers;
    using TheraMon2Client.DataTerminal.Interfaces;
    using TheraMon2Client.DataTerminal.Interfaces.Events;
    using TheraMon2Client.DataTerminal.Properties;
    using TheraMon2Client.DataTerminal.Reader;

    /// <summary>
    /// This is the state where TheraMonReader read the user memory from a chip.
    /// </summary>
    public class ReadWordState : IState
    {
        #region private variables

        /// <summary>
        ///     Steps for the reading of the words
        /// </summary>
        private enum Step
        {
            /// <summary>
            ///     Reading words
            /// </summary>
            ReadWord,

            /// <summary>
            ///     reading finished
            /// </summary>
            Done,

            /// <summary>
            ///     idle state
            /// </summary>
            Idle
        }

        /// <summary>
        /// Save results from the reading
        /// </summary>
        private List<byte> result;

        /// <summary>
        /// The current step of the read
        /// </summary>
        private Step step;

        /// <summary>
        /// Content type
        /// </summary>
        private string type;

        /// <summary>
        /// The address to read from
        /// </summary>
        private byte address;

        /// <summary>
        /// The retry limit
        /// </summary>
        private int retryLimit;
        #endregion

        /// <summary>
        /// The instance
        /// </summary>
        private static ReadWordState _instance = null;

        #region  constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadWordState"/> class.
        /// </summary>
        public ReadWordState()
        {
            // The retry limit is read once, when the singleton is created; ReaderRetryLimit must
            // parse as an integer.
            this.result = new List<byte>();
            this.step = Step.ReadWord;
            this.type = string.Empty;
            this.address = 0;
            this.retryLimit = int.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }
        #endregion

        #region Singleton Interface Members

        /// <summary>
        /// Instance of the this state.
        /// </summary>
        public static ReadWordState Instance
        {
            get
            {
                return _instance ?? (_instance = new ReadWordState());
            }
        }

        /// <summary>
        /// Sets the Address and the content type
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="address">The address.</param>
        public void SetAddressAndType(string type, byte address)
        {
            this.result.Clear();
            this.type = type;
            this.address = address;
        }
        #endregion

        #region IState Interface Members

        /// <summary>
        /// Called by an <see cref="ICommand"/> instance when the State Machine enters this state.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Enter(ICommand command)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            this.step = Step.ReadWord;
            // Marking the command handled on entry lets Execute send the word read straight away.
            currentCommand.CurrentCommandHandled();
        }

        /// <summary>
        /// Called by an <see cref="ICommand"/> instance to process the current state.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Execute(ICommand command)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;
            
            currentCommand.SetStatusMessage(Resources.Reader_ConnectedTo + ": " + currentCommand.ConnectedPort);

            if (!currentCommand.Reader.PortOpen)
            {
                currentCommand.ChangeState(LookForReaderState.Instance);
                return;
            }

            if (currentCommand.Reader.InQueue == 0)
            {
                if (this.step == Step.ReadWord)
                {
                    // The read is sent again on every idle poll until a successful reply moves the
                    // step to Done.
                    var cmd = new ReaderCommand(CommandType.READ_SINGLE_WORD, new List<byte>() { this.address });
                    currentCommand.SendCommand(cmd);
                }
                else if (this.step == Step.Idle)
                {
                    currentCommand.CurrentCommandHandled();
                }
                else if (this.step == Step.Done)
                {
                    // The result is delivered once: the step moves to Idle first, so later polls
                    // only mark commands handled.
                    this.step = Step.Idle;
                    currentCommand.CurrentCommandHandled();
                    currentCommand.WordRead(this.result, this.type, false);
                }
                else
                {
                    currentCommand.CurrentCommandHandled();
                    currentCommand.WordRead(new List<byte>(), this.type, true);
                }
            }
            else
            {
                if (!currentCommand.Reader.PortOpen)
                {
                    currentCommand.ChangeState(LookForReaderState.Instance);
                    return;
                }

                currentCommand.QueueCounter.Increase();

                // After more than 10 polls with a reply pending, the next queued command is forced
                // out so the exchange cannot stall.
                if (currentCommand.QueueCounter.Value > 10)
                {
                    currentCommand.SendNextQueuedCommand();
                    currentCommand.QueueCounter.Reset();
                }
            }
        }

        /// <summary>
        /// Called by an <see cref="ICommand"/> instance when asyncronous TheraMonReader Interface response is received. The
        /// error result of the communication with the TheraMonReader Interface, i.e. the error result of the TheraMonReader
        /// command, has to be checked in this method.
        /// </summary>
        /// <param name="command">The state machine command.</param>
        /// <param name="readerCommand">The result from the reader command.</param>
        public void Handle(ICommand command, ReaderCommand readerCommand)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            if (!currentCommand.Reader.PortOpen)
            {
                currentCommand.ChangeState(LookForReaderState.Instance);
                return;
            }


            if (readerCommand.Command == CommandType.READ_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    currentCommand.RetryCounter.Reset();
                    var data = ReaderTools.GetResponseData(readerCommand);
                    // The data bytes are reversed before they are handed on; the reversal changes
                    // the list returned by GetResponseData in place.
                    data.Reverse();
                    this.result = data;
                    this.step = Step.Done;
                }
                else
                {
                    currentCommand.RetryCounter.Increase();
                    // Once retries exceed the limit, failure is reported once: the counter starts
                    // afresh and the state rests until the next request.
                    if (currentCommand.RetryCounter.Value > this.retryLimit)
                    {
                        currentCommand.RetryCounter.Reset();
                        this.step = Step.Idle;
                        currentCommand.CurrentChip.Reset();
                        currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                        currentCommand.WordRead(new List<byte>(), this.type, true);
                    }
                }

                currentCommand.CurrentCommandHandled();
            }
            else
            {
                // Any other reply reports a failed read; unless the reader is lost the state is
                // kept.
                currentCommand.WordRead(new List<byte>(), this.type, true);
                if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                {
                    currentCommand.ChangeState(LookForReaderState.Instance);
                }
            }
        }

        /// <summary>
        /// Called by an <see cref="ICommand"/> instance when the State Machine exits this state, used for cleanup typically.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Exit(ICommand command)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;
            // Setting Idle on exit means a later Execute before Enter sends nothing and reports no
            // stale result.
            this.step = Step.Idle;
            currentCommand.ClearQueue();
        }
        #endregion
    }
}
