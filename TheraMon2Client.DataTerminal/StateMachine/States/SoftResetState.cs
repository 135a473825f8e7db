/*
 * Sends a reader soft reset followed by an RF-field reset, then returns to chip detection.
 * Repeated calls to Execute send the command for the current _step when the reader's in-queue is
 * empty, and Handle advances _step from each reply. Reply results are not checked, so any
 * SOFT_RESET or SPI_WRITE_WITH_RF_RESET reply counts as a completed step.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.Properties;
using TheraMon2Client.DataTerminal.Reader;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    public class SoftResetState : IState
    {
        /// <summary>
        /// Current step. Enter and Exit both set it back to SoftReset.
        /// </summary>
        private Step _step;
        private static SoftResetState _instance;
        private int _retryLimit;

        public SoftResetState()
        {
            _step = Step.SoftReset;
            // Int32.Parse throws if ReaderRetryLimit is missing or is not an integer.
            _retryLimit = Int32.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        public static SoftResetState Instance
        {
            // Created on first access and reused, so _step persists between visits and is reset
            // only by Enter and Exit.
            get { return _instance ?? (_instance = new SoftResetState()); }
        }

        public void Enter(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            _step = Step.SoftReset;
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

            // Until Handle advances _step, each poll with an empty in-queue sends the current
            // step's command again.
            if (trc.Reader.InQueue == 0)
            {

                if (_step == Step.SoftReset)
                {
                    var readerCommand = new ReaderCommand(CommandType.SOFT_RESET, new List<byte>());
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.ResetField)
                {
                    var readerCommand = new ReaderCommand(CommandType.SPI_WRITE_WITH_RF_RESET, new List<byte>());
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.Done)
                {
                    // Done returns to chip detection and raises no further event.
                    trc.ChangeState(LookForChipState.Instance);
                    trc.CurrentCommandHandled();
                }
                else
                {
                    trc.ChangeState(LookForChipState.Instance);
                    trc.CurrentCommandHandled();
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

            if (readerCommand.Command == CommandType.SOFT_RESET)
            {
                // The Result is not inspected, so a failed soft reset still moves on to the RF
                // reset.
                _step = Step.ResetField;
                trc.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.SPI_WRITE_WITH_RF_RESET)
            {
                _step = Step.Done;
                trc.CurrentCommandHandled();
            }
            else
            {
                // An unexpected reply type is reported and ends the sequence. A lost reader leads
                // to reader discovery, and anything else leads to chip detection.
                trc.ErrorOccured(ReaderError.SoftReset_Not_Implemented, readerCommand.Command.ToString());
                if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                {
                    trc.ChangeState(LookForReaderState.Instance);
                }
                else
                {
                    trc.ChangeState(LookForChipState.Instance);
                }
            }
        }

        public void Exit(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            _step = Step.SoftReset;
            // Dropping queued commands keeps leftovers of this sequence from being sent after the
            // state changes.
            trc.ClearQueue();
        }

        private enum Step
        {
            SoftReset,
            ResetField,
            Done
        }
    }
}
