/*
 * Detects a chip with the reader, reads its data and then keeps checking that it is still present
 * and how strong the field is. Each Execute tick sends at most one command, picked by _step, and
 * only while the reader queue is empty. Handle takes each reply, moves _step forward and updates
 * the shared CurrentChip, then calls CurrentCommandHandled. The normal path is CheckChipPresent,
 * GetActivated, GetCalibration, ShowChipPresent, then ShowStatus. A lost chip or too many failed
 * reads sends _step back to CheckChipPresent. The state is a singleton, so _step carries over
 * between entries.
 */
using System;
using System.Collections.Generic;
using TheraMon2Client.DataTerminal.Helpers;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Reader;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using System.Configuration;
using TheraMon2Client.DataTerminal.Properties;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    /// <summary>
    /// Polls for a chip. On detection it reads the activation word (address 3) and the calibration
    /// word (address 2), then alternates INVENTORY and GET_STATUS to track presence and field
    /// strength.
    /// </summary>
    public class LookForChipState :  IState
    {
        /// <summary>
        /// Steps run in declared order. ShowChipPresent sends nothing: it raises ChipPresent once
        /// and then hands over to ShowStatus.
        /// </summary>
        private enum Step
        {
            CheckChipPresent,
            GetActivated,
            GetCalibration,
            ShowChipPresent,
            ShowStatus
        }

        /// <summary>
        /// Enter and Exit both leave this alone, so re-entering the singleton resumes at whatever
        /// step it last reached.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Read once from the ReaderRetryLimit app setting; int.Parse throws at construction if the
        /// setting is missing or not an integer.
        /// </summary>
        private int _retryLimit;
        private static LookForChipState _instance;

        public static LookForChipState Instance => _instance ?? (_instance = new LookForChipState());

        public LookForChipState()
        {
            _step = Step.CheckChipPresent;
            _retryLimit = int.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        #region IState Members

        /// <summary>
        /// Unlike the activation and lock states, entry does not reset _step; it only releases the
        /// command slot.
        /// </summary>
        public void Enter(ICommand command)
        {
            var c = command as TheramonReaderCommand;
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

            // A tick with a non-empty queue sends nothing and only counts toward stuck-queue
            // detection in the else branch.
            if (c.Reader.InQueue == 0)
            {
                if (_step == Step.CheckChipPresent)
                {
                    // The counter is bumped here too, so its parity drives the alternation in
                    // ShowStatus.
                    c.CommandCounter.Increase();
                    var cmd = new ReaderCommand(CommandType.INVENTORY, new List<byte>());
                    c.SendCommand(cmd);
                    return;
                }

                if (_step == Step.GetActivated)
                {
                    byte address = 0x03;
                    var cmd = new ReaderCommand(CommandType.READ_SINGLE_WORD, new List<byte> {address});
                    c.SendCommand(cmd);
                    return;
                }

                if (_step == Step.GetCalibration)
                {
                    byte address = 0x02;
                    var cmd = new ReaderCommand(CommandType.READ_SINGLE_WORD, new List<byte> {address});
                    c.SendCommand(cmd);
                    return;
                }

                // This tick only raises ChipPresent. Status polling starts on the next idle tick.
                if (_step == Step.ShowChipPresent)
                {
                    c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                    _step = Step.ShowStatus;
                    return;
                }

                if (_step == Step.ShowStatus)
                {
                    // Even counts send INVENTORY and odd counts send GET_STATUS, so each command
                    // goes out every second tick.
                    if (c.CommandCounter.Value%2 == 0)
                    {
                        c.CommandCounter.Increase();
                        var cmd2 = new ReaderCommand(CommandType.INVENTORY, new List<byte>());
                        c.SendCommand(cmd2);
                        return;
                    }

                    c.CommandCounter.Increase();
                    var cmd = new ReaderCommand(CommandType.GET_STATUS, new List<byte>());
                    c.SendCommand(cmd);
                    return;
                }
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
                // More than 10 ticks with a pending queue is treated as a stuck command, and the
                // next queued command is forced out.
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
            // An INVENTORY reply that arrives during GetActivated or GetCalibration matches
            // neither branch and is only marked handled. After the first branch moves _step to
            // GetActivated, the ShowStatus test below fails, so a reply is processed once.
            if (readerCommand.Command == CommandType.INVENTORY)
            {
                if (_step == Step.CheckChipPresent)
                {
                    if (readerCommand.Result == CommandResult.OK)
                    {
                        var bytes = ReaderTools.GetResponseData(readerCommand);
                        // The chip number is the hyphenated hex of the reversed ID bytes, e.g.
                        // {0x01, 0xAB} gives "01-AB". It is compared as a string to tell chips
                        // apart.
                        var number = BitConverter.ToString(bytes.ToArray(), 0);
                        // The chip state is cleared only when a different chip answers, so the
                        // data already read survives repeated inventories of the same chip.
                        if (c.CurrentChip.Number != number)
                        {
                            c.CurrentChip.Reset();
                            c.CurrentChip.Number = number;
                            c.CurrentChip.Id = bytes;
                        }

                        _step = Step.GetActivated;
                    }
                    else
                    {
                        c.CurrentChip.Reset();
                        // No chip reply sets the field strength to 0 and keeps polling with
                        // CheckChipPresent.
                        c.ForceFieldChanged(0);
                    }
                }

                // While showing status, a successful inventory of the same chip only re-raises
                // ChipPresent.
                if (_step == Step.ShowStatus)
                {
                    if (readerCommand.Result == CommandResult.OK)
                    {
                        var bytes = ReaderTools.GetResponseData(readerCommand);
                        var number = BitConverter.ToString(bytes.ToArray(), 0);

                        if (c.CurrentChip.Number != number)
                        {
                            c.CurrentChip.Reset();
                            c.CurrentChip.Number = number;
                            c.CurrentChip.Id = bytes;

                            // A new chip re-enters the activation and calibration reads before it
                            // is shown.
                            _step = Step.GetActivated;
                        }
                        else
                        {
                            c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                        }
                    }
                    else
                    {
                        c.CurrentChip.Reset();
                        c.ForceFieldChanged(0);

                        // Losing the chip sends polling back to plain detection. A later detection
                        // therefore reads activation and calibration again.
                        _step = Step.CheckChipPresent;
                    }
                }
                c.CurrentCommandHandled();
                return;
            }

            if (readerCommand.Command == CommandType.GET_STATUS)
            {
                // Status is ignored until a chip number is known.
                if (readerCommand.Result == CommandResult.OK && c.CurrentChip.Number != "")
                {
                    var bytes = ReaderTools.GetResponseData(readerCommand);
                    // GetResponseData reverses Response[5..12], so bytes[0] is the last of those
                    // reply bytes, Response[12].
                    var byte0 = bytes[0];
                    // extract bits 7-6
                    byte0 = (byte) (byte0 & 0xC0);
                    // Example: 0xC5 & 0xC0 is 0xC0, and shifting right by 6 gives 3, so the field
                    // becomes 95 plus the Helper value. A value of 2 matches no branch and leaves
                    // forceField at 0.
                    byte0 = (byte) (byte0 >> 6);
                    decimal forceField = 0;
                    if (byte0 == 0)
                    {
                        forceField = 10 + Helper.GetRndDecimalForceField();
                    }
                    if (byte0 == 1)
                    {
                        forceField = 65 + Helper.GetRndDecimalForceField();
                    }
                    if (byte0 == 3)
                    {
                        forceField = 95 + Helper.GetRndDecimalForceField();
                    }
                    // bytes[4] requires the status data to hold at least 5 bytes; fewer would
                    // throw.
                    Helper.GetPointerInformations(bytes[4], ref c);
                    // The BitArray is built from the reversed status bytes, so bit 0 is the lowest
                    // bit of bytes[0]. The last argument is passed as false.
                    Helper.GetPointers(new System.Collections.BitArray(bytes.ToArray()), ref c, false);
                    // Field strength is reported after the pointer data has been written into c.
                    c.ForceFieldChanged(forceField);
                }
                c.CurrentCommandHandled();
                return;
            }

            if (readerCommand.Command == CommandType.READ_SINGLE_WORD)
            {
                // Which word the reply belongs to is inferred from _step, not from the reply. A
                // read reply in any other step is only marked handled.
                if (_step == Step.GetActivated)
                {
                    if (readerCommand.Result == CommandResult.OK)
                    {
                        c.RetryCounter.Reset();
                        var bytes = ReaderTools.GetResponseData(readerCommand);
                        // The activation flag is taken from word 3's bits and written into c by
                        // reference.
                        Helper.GetChipActivated(new System.Collections.BitArray(bytes.ToArray()), ref c);

                        _step = Step.GetCalibration;
                    }
                    else
                    {
                        c.RetryCounter.Increase();
                        // Failed reads are retried on later ticks, because _step stays
                        // GetActivated and Execute resends the read.
                        if (c.RetryCounter.Value > _retryLimit)
                        {
                            // The search starts over with an inventory and fresh retries.
                            c.RetryCounter.Reset();
                            _step = Step.CheckChipPresent;
                            c.CurrentChip.Reset();
                            c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                            // _step is set before the state change, so this instance starts again
                            // from an inventory.
                            c.ChangeState(LookForChipState.Instance);
                        }
                    }
                }
                else if (_step == Step.GetCalibration)
                {
                    if (readerCommand.Result == CommandResult.OK)
                    {
                        c.RetryCounter.Reset();
                        var bytes = ReaderTools.GetResponseData(readerCommand);
                        // Calibration settings come from word 2 and go into c. Only then does the
                        // chip become eligible to be shown.
                        Helper.GetChipSettings(new System.Collections.BitArray(bytes.ToArray()), ref c);
                        _step = Step.ShowChipPresent;
                    }
                    else
                    {
                        c.RetryCounter.Increase();
                        if (c.RetryCounter.Value > _retryLimit)
                        {
                            c.RetryCounter.Reset();
                            // Same give-up path as for the activation read: the chip is cleared,
                            // reported with its reset data, and detection restarts.
                            _step = Step.CheckChipPresent;
                            c.CurrentChip.Reset();
                            c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                            c.ChangeState(LookForChipState.Instance);
                        }
                    }
                }

                // Every READ_SINGLE_WORD reply frees the command slot, whether or not it advanced
                // the step.
                c.CurrentCommandHandled();
                return;
            }

            //fall through
            c.ErrorOccured(ReaderError.LookForChip_Not_Implemented_Command, readerCommand.Command.ToString());

            // Modifications to manage errors during data test to regenerate port connection.
            if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                c.ChangeState(LookForReaderState.Instance);
            else
                c.ChangeState(LookForChipState.Instance);
        }

        /// <summary>
        /// Exit clears the queue but keeps _step, so the next entry continues from the step reached
        /// here.
        /// </summary>
        public void Exit(ICommand command)
        {
            var c = command as TheramonReaderCommand;
            c.ClearQueue();
        }

        #endregion
    }
}
