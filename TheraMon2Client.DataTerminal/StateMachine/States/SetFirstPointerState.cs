/*
 * Overwrites 10 bits of the word at chip address 0x03 with bits taken from a pointer value, then
 * sends a reader soft reset and an RF-field reset. Repeated calls to Execute send the command for
 * the current _step whenever the reader's in-queue is empty, and Handle advances _step from each
 * reply, so progress needs Execute and Handle to alternate. SetNextPointer supplies the value to
 * merge, Enter captures the chip serial and Exit rewinds the fields. The outcome goes out through
 * FirstPointerSet, whose flag is true on every failure path and false only after the full sequence
 * has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using TheraMon2Client.DataTerminal.Helpers;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.Properties;
using TheraMon2Client.DataTerminal.Reader;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    public class SetFirstPointerState : IState
    {
        /// <summary>
        /// Current step of the sequence. Execute reads it to choose the command to send, and only
        /// Handle, Enter and Exit change it.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Write payload built in Handle from the read reply: address byte 0x03 followed by the
        /// modified word bytes.
        /// </summary>
        private List<byte> _payload;
        private static SetFirstPointerState _instance;
        /// <summary>
        /// Pointer value merged into the word. Only its low 16 bits reach the BitArray, and Exit
        /// sets it back to 0.
        /// </summary>
        private int _nextPointer;
        /// <summary>
        /// Serial of the chip present at Enter, reported with a successful FirstPointerSet.
        /// </summary>
        private string _serial;
        /// <summary>
        /// Number of failed replies tolerated per command before giving up, taken from the
        /// ReaderRetryLimit app setting.
        /// </summary>
        private int _retryLimit;

        public static SetFirstPointerState Instance
        {
            get
            {
                // Created on first access and reused afterwards, so the step, payload and pointer
                // persist across visits and are reset only by Enter and Exit.
                return _instance ?? (_instance = new SetFirstPointerState());
            }
        }

        public SetFirstPointerState()
        {
            _step = Step.ReadWord;
            _payload = new List<byte>();
            _nextPointer = 0;
            // Int32.Parse throws if the ReaderRetryLimit setting is missing or is not an integer,
            // so the first Instance access fails in that case.
            _retryLimit = Int32.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        /// <summary>
        /// Exit resets the pointer to 0 and Enter leaves it untouched, so it has to be set for each
        /// visit before the read reply is handled.
        /// </summary>
        public void SetNextPointer(int nextPointer)
        {
            _nextPointer = nextPointer;
        }

        public void Enter(ICommand command)
        {
            var trc = command as TheramonReaderCommand;

            // Restarting at ReadWord makes each visit read the current word afresh instead of
            // reusing an earlier payload.
            _step = Step.ReadWord;
            _payload.Clear();
            _serial = trc.CurrentChip.Number;
            trc.CurrentCommandHandled();
        }

        public void Execute(ICommand command)
        {
            var trc = command as TheramonReaderCommand;
            trc.SetStatusMessage(Resources.Reader_ConnectedTo + ": " + trc.ConnectedPort);

            // A closed port abandons the sequence and hands control to reader discovery.
            if (!trc.Reader.PortOpen)
            {
                trc.ChangeState(LookForReaderState.Instance);
                return;
            }

            // _step changes only in Handle. A failed reply that leaves it unchanged therefore
            // makes the next poll with an empty in-queue resend the same command, and that is how
            // retries happen.
            if (trc.Reader.InQueue == 0)
            {
                if (_step == Step.ReadWord)
                {
                    byte address = 0x03;
                    var readerCommand = new ReaderCommand(CommandType.READ_SINGLE_WORD, new List<byte> { address });
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.WriteWord)
                {
                    var readerCommand = new ReaderCommand(CommandType.WRITE_SINGLE_WORD, _payload);
                    trc.SendCommand(readerCommand);
                }
                else if (_step == Step.SoftReset)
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
                    // Done returns to chip detection and reports success with the serial captured
                    // at Enter.
                    trc.ChangeState(LookForChipState.Instance);
                    trc.CurrentCommandHandled();
                    trc.FirstPointerSet(false,_serial);
                }
                else
                {
                    trc.FirstPointerSet(true, "");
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

                // While replies are queued, each poll counts up. When the count passes 10 (on the
                // 11th poll), the next queued command is pushed and counting starts over.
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

            if (readerCommand.Command == CommandType.READ_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    trc.RetryCounter.Reset();
                    // The reply bytes become a bit array, the pointer's bits are spliced in, and
                    // the result is packed back into bytes.
                    var data = ReaderTools.GetResponseData(readerCommand);
                    var bits = new BitArray(data.ToArray());

                    bits = Helper.InvertBytes(bits);
                    // On a little-endian host bytes[0] is the low byte, so {bytes[1], bytes[0]} is
                    // the low 16 bits with the high byte first. For example, 0x1234 gives {0x12,
                    // 0x34}.
                    var bytes = BitConverter.GetBytes(_nextPointer);

                    var nextPointer = new BitArray(new[] { bytes[1], bytes[0] });
                    nextPointer = Helper.InvertBytes(nextPointer);

                    // Copies the last 10 positions of the pointer's bit array, as arranged by
                    // Helper.InvertBytes, into the last 10 positions of the word's bit array.
                    // Every other bit read from the chip is kept.
                    for (var i = 0; i < 10; i++)
                    {
                        bits[bits.Count - 1 - i] = nextPointer[nextPointer.Count - 1 - i];
                    }

                    bits = Helper.InvertBytes(bits);

                    // The division is exact because the bits came from whole bytes.
                    var byteArray = new byte[bits.Length / 8];
                    bits.CopyTo(byteArray, 0);

                    const byte address = 0x03;
                    _payload.Clear();
                    _payload.AddRange(byteArray);
                    // The word bytes are written in reverse of their BitArray order, and the
                    // address 0x03 is prefixed to form the WRITE_SINGLE_WORD payload.
                    _payload.Reverse();
                    _payload.Insert(0, address);

                    _step = Step.WriteWord;
                }
                else
                {
                    // A failed read leaves _step at ReadWord so the next poll retries. Once the
                    // shared retry counter passes the limit, the chip is reset and re-announced,
                    // an error is raised, and control returns to chip detection with the failure
                    // flag.
                    trc.RetryCounter.Increase();
                    if (trc.RetryCounter.Value > _retryLimit)
                    {
                        trc.RetryCounter.Reset();
                        trc.CurrentChip.Reset();
                        trc.ChipPresent(trc.CurrentChip.Number, trc.CurrentChip.PointerMismatch,
                            trc.CurrentChip);
                        trc.ErrorOccured(ReaderError.FirstPointer_Read_RetryCounterFull, readerCommand.Result.ToString());
                        trc.ChangeState(LookForChipState.Instance);
                        trc.FirstPointerSet(true, "");
                    }
                }

                trc.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.WRITE_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    trc.RetryCounter.Reset();
                    // After a successful write the reader is soft reset.
                    _step = Step.SoftReset;
                }
                else
                {
                    // Uses the same retry scheme as the read, with a write-specific error code.
                    trc.RetryCounter.Increase();
                    if (trc.RetryCounter.Value > _retryLimit)
                    {
                        trc.RetryCounter.Reset();
                        trc.CurrentChip.Reset();
                        trc.ChipPresent(trc.CurrentChip.Number, trc.CurrentChip.PointerMismatch,
                            trc.CurrentChip);
                        trc.ErrorOccured(ReaderError.FirstPointer_WriteFailed, readerCommand.Result.ToString());
                        trc.ChangeState(LookForChipState.Instance);
                        trc.FirstPointerSet(true, "");
                    }
                }
                trc.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.SOFT_RESET)
            {
                // The soft-reset and RF-reset replies advance the sequence whatever their Result,
                // so neither of those commands is retried.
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
                // Any other reply type is reported and ends the sequence. ERR_READER_LOST leads to
                // reader discovery, and anything else leads to chip detection.
                trc.ErrorOccured(ReaderError.FirstPointer_Not_Implemented_Command, readerCommand.Command.ToString());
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

            // Rewinds the step and pointer, and drops queued reader commands so nothing from this
            // sequence is sent after leaving.
            _step = Step.ReadWord;
            _nextPointer = 0;
            trc.ClearQueue();
        }

        private enum Step
        {
            ReadWord,
            WriteWord,
            SoftReset,
            ResetField,
            Done
        }
    }
}
