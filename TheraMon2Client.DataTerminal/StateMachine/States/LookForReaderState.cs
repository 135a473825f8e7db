namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    using System;
    using System.Configuration;

    using TheraMon2Client.DataTerminal.Interfaces;
    using TheraMon2Client.DataTerminal.Properties;
    using TheraMon2Client.DataTerminal.Reader;

    /// <summary>
    /// This is the state where TheraMonReader is searching for the connected reader.
    /// </summary>
    public class LookForReaderState : IState
    {
        #region private variables

        /// <summary>
        ///     Step for initialy connecting reader
        /// </summary>
        private enum Step
        {
            /// <summary>
            ///     Step to gather all available ports
            /// </summary>
            GetPorts,

            /// <summary>
            ///     Step to select the next port to try.
            /// </summary>
            SelectPort,

            /// <summary>
            ///     Step to try if the selected port is responding.
            /// </summary>
            TryPort,

            /// <summary>
            ///     Step to remove selected port from ports list
            /// </summary>
            Remove,

            /// <summary>
            ///     Step to reset to ready state
            /// </summary>
            ResetToReady,

            /// <summary>
            ///     Reader found
            /// </summary>
            Done
        }

        /// <summary>
        /// The current step for connecting a reader
        /// </summary>
        private Step _step;

        /// <summary>
        /// The selected port index
        /// </summary>
        private int _selPortIndex;

        /// <summary>
        /// The retry limit
        /// </summary>
        private int _retryLimit;

        /// <summary>
        /// The instance
        /// </summary>
        private static LookForReaderState _instance = null;
        #endregion

        #region  constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LookForReaderState"/> class.
        /// </summary>
        public LookForReaderState()
        {
            // Every search begins by listing ports; Enter also resets this, so a reused singleton
            // never resumes a half-finished scan.
            this._step = Step.GetPorts;
            this._selPortIndex = 0;
            // ReaderRetryLimit must be present and parse as an integer, or int.Parse throws here;
            // the lookup happens once, when the singleton is first created.
            this._retryLimit = int.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Determines whether [is trying port].
        /// </summary>
        /// <returns>
        /// The determination.
        /// </returns>
        public bool IsTryingPort()
        {
            return this._step == Step.TryPort;
        }

        /// <summary>
        /// Sets the  remove step.
        /// </summary>
        public void SetRemoveStep()
        {
            this._step = Step.Remove;
        }
        #endregion

        #region Singleton Interface Members

        /// <summary>
        /// Gets the singleton instance of this state.
        /// </summary>
        public static LookForReaderState Instance
        {
            get
            {
                // The state is created lazily on first access and then shared, so its step and
                // port index carry over between visits until Enter resets them.
                return _instance ?? (_instance = new LookForReaderState());
            }
        }

        #endregion

        #region IState Interface Members
        /// <summary>
        /// Called by an <see cref="ICommand"/> instance when the State Machine enters this state.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Enter(ICommand command)
        {
            // The as-cast yields null for any other ICommand, and every line below would then
            // throw; callers must pass a TheramonReaderCommand.
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            currentCommand.SetStatusMessage(Resources.Reader_LookingForReader);
            currentCommand.CurrentChip.Reset();
            // The connected port is cleared so a stale name is not shown while the search runs;
            // Handle sets it again once a port answers STATUS_EM.
            currentCommand.ConnectedPort = "";
            this._selPortIndex = 0;
            // Any port still open from an earlier connection is closed first, so that SelectPort
            // can open it again; errors on close are ignored because the search restarts
            // regardless.
            try
            {
                if (currentCommand.Reader.PortOpen)
                {
                    currentCommand.Reader.Close();
                }
            }
            catch (Exception)
            {
            }

            this._step = Step.GetPorts;

            // Counters and the pending reader command are cleared so that retry and queue counts
            // from the previous state do not shorten this search.
            currentCommand.CommandCounter.Reset();
            currentCommand.QueueCounter.Reset();
            currentCommand.RetryCounter.Reset();
            currentCommand.CurrentReaderCommand = null;
        }

        /// <summary>
        /// Called by an <see cref="ReaderCommand"/> instance to process the current state.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Execute(ICommand command)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            if (this._step == Step.GetPorts)
            {
                currentCommand.SetStatusMessage(Resources.Reader_GetPortNames);
                currentCommand.Ports.Clear();
                // The port list is rebuilt on every scan, so ports plugged in or removed meanwhile
                // are picked up.
                currentCommand.Ports.AddRange(ReaderTools.GetAvailablePorts());
                // With no ports the step stays GetPorts, so every Execute call scans again until a
                // port appears.
                if (currentCommand.Ports.Count > 0)
                {
                    this._step = Step.SelectPort;
                }
                
                currentCommand.ReaderPresent(false);
            }
            else if (this._step == Step.SelectPort)
            {
                // Ports can be emptied between steps (Handle clears them on success), so an empty
                // list sends the search back to a fresh scan instead of indexing into it.
                if (currentCommand.Ports.Count > 0)
                {
                    try
                    {
                        // _selPortIndex is wrapped to zero in the Remove step, so it stays inside
                        // the list that was current when that step rebuilt it.
                        currentCommand.PortTrying = currentCommand.Ports[this._selPortIndex];
                        currentCommand.Reader.Open(currentCommand.PortTrying);
                        // Open may return without the port being open; either way an unusable port
                        // is moved to Remove and the next one is tried.
                        if (currentCommand.Reader != null && currentCommand.Reader.PortOpen)
                        {
                            this._step = Step.TryPort;
                        }
                        else
                        {
                            this._step = Step.Remove;
                        }
                    }
                    catch (Exception)
                    {
                        this._step = Step.Remove;
                        currentCommand.ReaderPresent(false);
                    }
                }
                else
                {
                    this._step = Step.GetPorts;

                    return;
                }
            }
            else if (this._step == Step.TryPort)
            {
                currentCommand.SetStatusMessage(Resources.Reader_TryingPort + ": " + currentCommand.PortTrying);
                // Incrementing the command counter here gives each probe its own count; the
                // counter is reset in Enter.
                currentCommand.CommandCounter.Increase();
                // STATUS_EM is sent as a probe; only a successful reply to it (see Handle) marks
                // this port as the reader.
                var com = new ReaderCommand(CommandType.STATUS_EM, new System.Collections.Generic.List<byte>());
                currentCommand.SendCommand(com);
            }
            else if (this._step == Step.ResetToReady)
            {
                // After the reader is found it is reset with SPI_WRITE_WITH_RF_RESET; Done is
                // reached only when that reply succeeds.
                var com = new ReaderCommand(CommandType.SPI_WRITE_WITH_RF_RESET, new System.Collections.Generic.List<byte>());
                currentCommand.SendCommand(com);
            }
            else if (this._step == Step.Done)
            {
                currentCommand.SetStatusMessage(Resources.Reader_ConnectedTo + ": " + currentCommand.ConnectedPort);

                // Leaving this state calls Exit, which resets the step to GetPorts and clears the
                // reader queue.
                currentCommand.ChangeState(LookForChipState.Instance);
            }
            else if (this._step == Step.Remove)
            {
                currentCommand.SetStatusMessage(Resources.Reader_GetPortNames);
                currentCommand.Ports.Clear();
                // The list is rebuilt before the index moves on, so a port that vanished meanwhile
                // is not selected.
                currentCommand.Ports.AddRange(ReaderTools.GetAvailablePorts());

                // The next port is tried after the failed one; with ports A, B, C and index 2
                // failing, the index becomes 3, reaches Count and wraps to 0.
                this._selPortIndex++;

                currentCommand.PortTrying = "";

                // reset Port, inclusive resetting the serial port!
                try
                {
                    if (currentCommand.Reader != null && currentCommand.Reader.PortOpen)
                    {
                        currentCommand.Reader.Close();
                    }
                }
                catch (Exception)
                {
                }

                currentCommand.ReaderPresent(false);
                // Wrapping to zero means the search goes round the ports repeatedly until one
                // answers.
                if (this._selPortIndex >= currentCommand.Ports.Count)
                {
                    this._selPortIndex = 0;
                }

                this._step = Step.SelectPort;
            }
        }

        /// <summary>
        /// Called by an <see cref="ReaderCommand"/> instance to process the result of the response of the
        /// <see cref="TheraMonReader"/> after command has been send to it.
        /// </summary>
        /// <param name="command">The state machine command.</param>
        /// <param name="readerCommand">The result from the reader command.</param>
        public void Handle(ICommand command, ReaderCommand readerCommand)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            // A successful STATUS_EM reply fixes the port being tried as the connected port and
            // moves on to the reset step.
            if (readerCommand.Result == CommandResult.OK && readerCommand.Command == CommandType.STATUS_EM)
            {
                currentCommand.RetryCounter.Reset();
                currentCommand.CurrentChip.Reset();
                currentCommand.ConnectedPort = currentCommand.PortTrying;
                // The port list is emptied once connected; any later SelectPort therefore rescans
                // first.
                currentCommand.Ports.Clear();
                currentCommand.PortTrying = "";

                currentCommand.ReaderPresent(true);

                this._step = Step.ResetToReady;
                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Result == CommandResult.ERR_UART_ERROR_FLAG && readerCommand.Command == CommandType.STATUS_EM)
            {
                currentCommand.RetryCounter.Increase();
                if (currentCommand.RetryCounter.Value > this._retryLimit)
                {
                    currentCommand.RetryCounter.Reset();
                    currentCommand.ReaderPresent(false);

                    this._step = Step.Remove;
                }

                // Every branch marks the command as handled, so the machine can send the next
                // command whatever the result.
                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Result == CommandResult.OK && readerCommand.Command == CommandType.SPI_WRITE_WITH_RF_RESET)
            {
                currentCommand.ReaderPresent(true);
                this._step = Step.Done;
                currentCommand.CurrentCommandHandled();
            }
            else
            {
                // Any other reply, including a failed reset, counts as no reader on this port and
                // moves on to the next one.
                this._step = Step.Remove;
                currentCommand.ReaderPresent(false);
                currentCommand.CurrentCommandHandled();
            }
        }

        /// <summary>
        /// Called by an <see cref="ReaderCommand"/> instance when the State Machine exits this state, used for cleanup
        /// typically.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Exit(ICommand command)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            this._step = Step.GetPorts;

            // Replies still queued from the port being probed are dropped so that the next state
            // does not receive them.
            currentCommand.Reader.ClearQueue();
        }
        #endregion
    }
}
