/*
 * Runs a read-modify-write of one chip word through the reader as a shared singleton state: it
 * reads the word at address 0x03, sets one bit, writes the word back, then issues a soft reset.
 * Execute sends only the current step's command, and only when the reader's queue is empty; Handle
 * inspects each reply and advances _step. Reaching Done reports Activated(false) once, while
 * exhausted retries and unexpected replies report Activated(true). Enter restarts at ReadWord, and
 * Exit parks at Idle and clears the command queue.
 */
using System.Collections;
using System.Collections.Generic;
using TheraMon2Client.DataTerminal.Helpers;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Reader;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.Properties;

using System;
using System.Configuration;

namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    public class ActivateState : IState
    {
        private enum Step
        {
            ReadWord,
            WriteWord,
            Softreset,
            Done,
            Idle
        }

        private Step _step;
        /// <summary>
        /// Holds the address byte followed by the modified word from the read reply until the write
        /// is sent.
        /// </summary>
        private List<byte> _payload;
        private int _retryLimit;
        private static ActivateState _instance;

        /// <summary>
        /// Created on first access and then reused, so _step and _payload persist between uses
        /// until Enter resets them.
        /// </summary>
        public static ActivateState Instance => _instance ?? (_instance = new ActivateState());

        public ActivateState()
        {
            _step = Step.ReadWord;
            _payload = new List<byte>();
             // int.Parse throws if ReaderRetryLimit is missing or not a number, so construction
             // fails without that setting.
             _retryLimit = int.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }

        #region IState Members

        public void Enter(ICommand command)
        {
            var c = command as TheramonReaderCommand;
            _step = Step.ReadWord;
            _payload.Clear();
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

            // A command is sent only when the reader reports nothing pending; otherwise this call
            // counts toward the stuck-queue check below.
            if (c.Reader.InQueue == 0)
            {
                if (_step == Step.ReadWord)
                {
                    byte address = 0x03;
                    var cmd = new ReaderCommand(CommandType.READ_SINGLE_WORD, new List<byte> { address });
                    c.SendCommand(cmd);
                    return;
                }

                if (_step == Step.WriteWord)
                {
                    // Sent again on each Execute while the step stays WriteWord, which is how a
                    // failed write is retried with the same payload.
                    var cmd = new ReaderCommand(CommandType.WRITE_SINGLE_WORD, _payload);
                    c.SendCommand(cmd);
                    return;
                }

                if (_step == Step.Softreset)
                {
                    var cmd = new ReaderCommand(CommandType.SOFT_RESET, new List<byte>());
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
                    // Moving to Idle first means the completion is reported only once.
                    _step = Step.Idle;
                    c.CurrentCommandHandled();
                    c.Activated(false);
                    return;
                }

                c.CurrentCommandHandled();
                c.Activated(true);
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
                // The counter rises once per Execute with a non-empty queue, so the eleventh such
                // call forces the next queued command out.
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

            if (readerCommand.Command == CommandType.READ_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    c.RetryCounter.Reset();
                    var bytes = ReaderTools.GetResponseData(readerCommand);

                    var bits = new BitArray(bytes.ToArray());
                    bits = Helper.InvertBytes(bits);
                    // Between the two Helper.InvertBytes calls, index Count - 1 - 16 is set; for
                    // 16 data bytes (128 bits) that is index 111. An OK reply shorter than 21
                    // bytes gives no data, and this index then throws.
                    bits[bits.Count - 1 - 16] = true;
                    bits = Helper.InvertBytes(bits);

                    var res = new byte[bits.Length / 8];
                    bits.CopyTo(res, 0);

                    byte address = 0x03;

                    _payload.Clear();
                    _payload.AddRange(res);
                    // After reversing, address 0x03 is put in front, so 16 data bytes make a
                    // 17-byte write payload.
                    _payload.Reverse();
                    _payload.Insert(0, address);

                    _step = Step.WriteWord;
                }
                else
                {
                    // With a limit of 3, the fourth failure since the last success triggers the
                    // reset below; until then _step stays ReadWord and Execute resends the read.
                    c.RetryCounter.Increase();
                    // Once retries run out, the chip is reset and re-reported, and activation is
                    // reported as failed once; the state then rests until the next request.
                    if (c.RetryCounter.Value > _retryLimit)
                    {
                        c.RetryCounter.Reset();
                        _step = Step.Idle;
                        c.CurrentChip.Reset();
                        c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                        c.Activated(true);
                    }
                }
                c.CurrentCommandHandled();
                return;
            }

            if (readerCommand.Command == CommandType.WRITE_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    c.RetryCounter.Reset();
                    _step = Step.Softreset;
                }
                else
                {
                    c.RetryCounter.Increase();
                    // Same limit rule as the read; below it, _step stays WriteWord and the same
                    // payload is written again.
                    if (c.RetryCounter.Value > _retryLimit)
                    {
                        c.RetryCounter.Reset();
                        _step = Step.Idle;
                        c.CurrentChip.Reset();
                        c.ChipPresent(c.CurrentChip.Number, c.CurrentChip.PointerMismatch, c.CurrentChip);
                        c.Activated(true);
                    }
                }

                c.CurrentCommandHandled();
                return;
            }

            if (readerCommand.Command == CommandType.SOFT_RESET)
            {
                // Any reply to the soft reset, whatever its Result, completes the sequence.
                _step = Step.Done;
                c.CurrentCommandHandled();
                return;
            }

            //fall through
            c.Activated(true);

            // Modifications to manage errors during data test to regenerate port connection.
            if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                c.ChangeState(LookForReaderState.Instance);
        }

        public void Exit(ICommand command)
        {
            var c = command as TheramonReaderCommand;
            // Idle keeps Execute from sending anything if it is called again before a fresh Enter.
            _step = Step.Idle;
            c.ClearQueue();
        }

        #endregion
    }
}
