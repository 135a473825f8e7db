/*
 * Reads a chip's stored measurement record as one state of a polling state machine. Execute runs
 * on each tick and sends at most one command while the reader's queue is empty; Handle processes
 * each answer and sets the progress flags that Execute checks next. The order it keeps is 15
 * user-memory words, charge deactivation, flush, a status read that loads the ring pointers, one
 * READ_MEASURE_DATA per block from the lower to the upper pointer, and then an RF reset before
 * handing over to the chip search. Each 16-byte block is decoded by GetVoltage and GetTemperatures
 * into temperature items followed by one voltage item. Failed flush, word and block reads count on
 * the shared RetryCounter and, past ReaderRetryLimit, reset the chip and return to
 * LookForChipState; a failed inventory or a weak field does so at once, and a closed port returns
 * to LookForReaderState.
 */
namespace TheraMon2Client.DataTerminal.StateMachine.States
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    using TheraMon2Client.DataTerminal.Helpers;
    using TheraMon2Client.DataTerminal.Interfaces;
    using TheraMon2Client.DataTerminal.Interfaces.Events;
    using TheraMon2Client.DataTerminal.Properties;
    using TheraMon2Client.DataTerminal.Reader;

    /// <summary>
    /// This is the state where TheraMonReader read the measured data from a chip.
    /// </summary>
    public class ReadMeasureDataState : IState
    {
        #region private variables

        /// <summary>
        /// indicator if chip is flushed
        /// </summary>
        private bool _bChipFlushed;

        /// <summary>
        /// indicator if we start reading
        /// </summary>
        private bool _bStartReading;

        /// <summary>
        /// indicator if we are done
        /// </summary>
        private bool _bReadingDone;

        /// <summary>
        /// indicator if reset is done
        /// </summary>
        private bool _bResetDone;

        /// <summary>
        /// current number read
        /// </summary>
        private int _iCountRead;

        /// <summary>
        /// target sum to read
        /// </summary>
        private int _iSumToRead;

        /// <summary>
        /// current memory block
        /// </summary>
        private byte _bMemoryBlock;

        /// <summary>
        /// indicator if we should make a dump
        /// </summary>
        private bool _doDump;

        /// <summary>
        /// indicator if charge is deactivated
        /// </summary>
        private bool _bChargeDeactivated;

        /// <summary>
        /// The retry limit
        /// </summary>
        private int _retryLimit;

        /// <summary>
        /// The instance
        /// </summary>
        private static ReadMeasureDataState _instance = null;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadMeasureDataState"/> class.
        /// </summary>
        public ReadMeasureDataState()
        {
            this._bChipFlushed = false;
            this._bStartReading = false;
            this._bReadingDone = false;
            this._bResetDone = false;
            this._iCountRead = 0;
            this._iSumToRead = 0;
            this._bMemoryBlock = 0;
            this._bChargeDeactivated = false;
            this._doDump = false;
            // int.Parse throws if the ReaderRetryLimit setting is missing or not a number. Every
            // retry check below increments RetryCounter first and then tests Value > limit, so
            // with a limit of 3 the fourth consecutive failed answer is the one that gives up.
            this._retryLimit = int.Parse(ConfigurationManager.AppSettings["ReaderRetryLimit"]);
        }
        #endregion

        #region Singleton Interface Members

        /// <summary>
        /// Gets instance of state.
        /// </summary>
        public static ReadMeasureDataState Instance
        {
            get
            {
                // The instance is created on first access and reused for every chip, so the
                // progress fields outlive a single read and have to be cleared in Enter.
                return _instance ?? (_instance = new ReadMeasureDataState());
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sets the memory dump.
        /// </summary>
        /// <param name="dump">if set to <c>true</c> [dump].</param>
        public void SetMemoryDump(bool dump)
        {
            // Enter does not clear this flag, so it stays in force for later chips until it is set
            // again. At the end it decides between MemoryDump and ReaderData, and it is also
            // passed to Helper.GetPointers.
            this._doDump = dump;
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

            // Every progress flag and counter goes back to its starting value, so a new chip
            // restarts at user-memory word 0; _doDump and the command's shared CommandCounter are
            // left as they are.
            this._bChipFlushed = false; // maybe there is a delay until the chip is flushed in reader
            this._bStartReading = false;
            this._bReadingDone = false;
            this._bResetDone = false;
            this._bChargeDeactivated = false;
            this._iCountRead = 0;
            this._iSumToRead = 0;
            this._bMemoryBlock = 0;

            currentCommand.CurrentCommandHandled();
        }

        /// <summary>
        /// Called by an <see cref="ICommand"/> instance to process the current state.
        /// </summary>
        /// <param name="command">The reference to the command object which controls this particular state.</param>
        public void Execute(ICommand command)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;
            
            // The status line is refreshed on every tick, even when nothing is sent.
            currentCommand.SetStatusMessage(Resources.Reader_ConnectedTo + ": " + currentCommand.ConnectedPort);

            // A closed port sends the machine back to the reader search before anything is queued.
            if (!currentCommand.Reader.PortOpen)
            {
                currentCommand.ChangeState(LookForReaderState.Instance);
                return;
            }

            // A new command is built only when the reader has nothing queued; otherwise the else
            // branch below waits on the queue.
            if (currentCommand.Reader.InQueue == 0)
            {
                // CommandCounter interleaves INVENTORY and GET_STATUS. Counter 0 or 15 sends
                // INVENTORY, 9 or 18 sends GET_STATUS, and 45, a multiple of both, sends INVENTORY
                // because this branch is tested first. Each of these branches increments the
                // counter, which moves it off the multiple.
                if (currentCommand.CommandCounter.Value % 15 == 0)
                {
                    currentCommand.CommandCounter.Increase();

                    var cmd = new ReaderCommand(CommandType.INVENTORY, new List<byte>());
                    currentCommand.SendCommand(cmd);
                    return;
                }

                if (currentCommand.CommandCounter.Value % 9 == 0 && currentCommand.CommandCounter.Value % 15 != 0)
                {
                    currentCommand.CommandCounter.Increase();
                    var cmd = new ReaderCommand(CommandType.GET_STATUS, new List<byte>());
                    currentCommand.SendCommand(cmd);
                    return;
                }

                // Reads user-memory words 0 to 14, one per idle tick. The index advances only in
                // Handle on a good answer, so a failed word is asked for again. This branch leaves
                // CommandCounter unchanged, so once the counter sits off a multiple of 9 and 15,
                // the 15 reads run back to back.
                if (this._bMemoryBlock <= 14)
                {
                    var cmd = new ReaderCommand(CommandType.READ_SINGLE_WORD, new List<byte> { this._bMemoryBlock });
                    currentCommand.SendCommand(cmd);
                    return;
                }

                // Charge deactivation, flush and the block reads follow strictly in this order,
                // each gated by a flag that only Handle sets.
                if (!this._bChargeDeactivated)
                {
                    currentCommand.CommandCounter.Increase();
                    var cmd = new ReaderCommand(CommandType.CHARGE_ACTIVATION_DEACTIVATE, new List<byte>());
                    currentCommand.SendCommand(cmd);
                    return;
                }

                if (!this._bChipFlushed)
                {
                    currentCommand.CommandCounter.Increase();
                    var cmd = new ReaderCommand(CommandType.FLUSH_MEASURE_DATA, new List<byte>());
                    currentCommand.SendCommand(cmd);
                    return;
                }

                if (!this._bReadingDone)
                {
                    // _bStartReading is set only by a GET_STATUS answer that arrives after the
                    // flush. Until then, each idle tick asks for status again to load the
                    // pointers.
                    if (this._bStartReading)
                    {
                        currentCommand.CommandCounter.Increase();
                        // LastReadingSuccess tells DoReading whether to step to the next block or
                        // to request the same block again after a failed read.
                        this.DoReading(currentCommand, currentCommand.CurrentChip.LastReadingSuccess);
                    }
                    else
                    {
                        currentCommand.CommandCounter.Increase();
                        var cmd = new ReaderCommand(CommandType.GET_STATUS, new List<byte>());
                        currentCommand.SendCommand(cmd);
                    }
                }
                else
                {
                    currentCommand.CommandCounter.Increase();
                    // After the last block an RF reset is sent. Handle sets _bResetDone on any
                    // answer to it, and the next idle tick hands over to the chip search.
                    if (this._bResetDone)
                    {
                        currentCommand.ChangeState(LookForChipState.Instance);
                        currentCommand.CurrentCommandHandled();
                    }
                    else
                    {
                        var cmd = new ReaderCommand(CommandType.SPI_WRITE_WITH_RF_RESET, new List<byte>());
                        currentCommand.SendCommand(cmd);
                    }
                }
            }
            else
            {
                if (!currentCommand.Reader.PortOpen)
                {
                    currentCommand.ChangeState(LookForReaderState.Instance);
                    return;
                }

                // Each tick with a non-empty queue adds one. When the count passes 10, on the
                // eleventh such tick after a reset, the next queued command is pushed out and the
                // count restarts.
                currentCommand.QueueCounter.Increase();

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

            // Answers that arrive after the port has closed are dropped, and the reader search
            // takes over.
            if (!currentCommand.Reader.PortOpen)
            {
                currentCommand.ChangeState(LookForReaderState.Instance);
                return;
            }


            if (readerCommand.Command == CommandType.INVENTORY)
            {
                // Only a failed inventory is acted on: the chip is cleared, reported through
                // ChipPresent with its reset values, and the chip search restarts.
                if (readerCommand.Result != CommandResult.OK)
                {
                    currentCommand.CurrentChip.Reset();
                    currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                    currentCommand.ErrorOccured(ReaderError.ReadChip_InventoryFailed, readerCommand.Result.ToString());
                    currentCommand.ChangeState(LookForChipState.Instance);
                }

                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.GET_STATUS)
            {
                // A failed status, or a chip without a number, is only marked handled; before
                // reading starts, Execute simply asks for status again on a later idle tick.
                if (readerCommand.Result == CommandResult.OK && currentCommand.CurrentChip.Number != "")
                {
                    var data = ReaderTools.GetResponseData(readerCommand);
                    // The top two bits of the first data byte give a field code from 0 to 3. For
                    // example, 0x47 & 0xC0 = 0x40, and shifting right by 6 gives 1, so the base is
                    // 65. Code 2 matches no branch and leaves forceField at 0.
                    var fieldInfo = (byte)(data[0] & 0xC0); // Read bit 6 and 7 for E-Field
                    fieldInfo >>= 6;
                    decimal forceField = 0m;
                    if (fieldInfo == 0)
                    {
                        forceField = 10 + Helper.GetRndDecimalForceField();
                    }

                    if (fieldInfo == 1)
                    {
                        forceField = 65 + Helper.GetRndDecimalForceField();
                    }

                    if (fieldInfo == 3)
                    {
                        forceField = 95 + Helper.GetRndDecimalForceField();
                    }

                    if (forceField >= 60)
                    {
                        // Byte 4 and the whole response as a bit array feed the chip's pointer
                        // fields through Helper, with _doDump passed on.
                        Helper.GetPointerInformations(data[4], ref currentCommand);
                        Helper.GetPointers(new BitArray(data.ToArray()), ref currentCommand, this._doDump);
                        // Reading is armed only once, on the first status at or above 60 after the
                        // flush. Later periodic status answers update the pointers without moving
                        // PointerCurrent back to PointerLower.
                        if (this._bChipFlushed && !this._bStartReading)
                        {
                            currentCommand.CurrentChip.PointerCurrent = currentCommand.CurrentChip.PointerLower;
                            this._bStartReading = true;
                        }

                        currentCommand.ForceFieldChanged(forceField);
                    }
                    else
                    {
                        // A field below 60 aborts the chip at once, without using the retry
                        // counter.
                        currentCommand.CurrentChip.Reset();
                        currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                        currentCommand.ErrorOccured(ReaderError.ReadChip_ForceFieldLow, "");
                        currentCommand.ChangeState(LookForChipState.Instance);
                    }
                }

                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.FLUSH_MEASURE_DATA)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    // A good flush unlocks the status read that starts block reading, and clears
                    // the retry count for that step.
                    this._bChipFlushed = true;
                    currentCommand.RetryCounter.Reset();
                }
                else
                {
                    currentCommand.RetryCounter.Increase();
                    // Retries continue until ReaderRetryLimit is exceeded; giving up resets the
                    // counter, so the chip search that follows gets its own retries.
                    if (currentCommand.RetryCounter.Value > this._retryLimit)
                    {
                        currentCommand.RetryCounter.Reset();
                        currentCommand.CurrentChip.Reset();
                        currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                        currentCommand.ErrorOccured(ReaderError.ReadChip_Flush_RetryCounterFull, "");
                        currentCommand.ChangeState(LookForChipState.Instance);
                    }
                }

                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.CHARGE_ACTIVATION_DEACTIVATE)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    this._bChargeDeactivated = true;
                    currentCommand.RetryCounter.Reset();
                }
                else
                {
                    currentCommand.RetryCounter.Increase();

                    // it doesnt check if deactivate works or not
                    if (currentCommand.RetryCounter.Value > this._retryLimit)
                    {
                        currentCommand.RetryCounter.Reset();
                        // Past the limit the flag is set anyway, so the sequence goes on to the
                        // flush instead of abandoning the chip.
                        this._bChargeDeactivated = true;
                    }
                }

                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.READ_SINGLE_WORD)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    // The raw Response, not the extracted data, is stored as BitConverter hex text
                    // such as 0A-FF. The word index then moves on, so Execute requests the next
                    // word.
                    currentCommand.CurrentChip.UserMemoryItems.Add(BitConverter.ToString(readerCommand.Response.ToArray()));
                    this._bMemoryBlock++;
                    currentCommand.RetryCounter.Reset();
                }
                else
                {
                    currentCommand.RetryCounter.Increase();
                    if (currentCommand.RetryCounter.Value > this._retryLimit)
                    {
                        // The word index is set back to 0, so the next attempt starts again at
                        // word 0.
                        this._bMemoryBlock = 0;
                        currentCommand.CurrentChip.Reset();
                        currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                        currentCommand.ErrorOccured(ReaderError.ReadChip_Flush_RetryCounterFull, "");
                        currentCommand.ChangeState(LookForChipState.Instance);
                        currentCommand.RetryCounter.Reset();
                    }
                }

                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.READ_MEASURE_DATA)
            {
                if (readerCommand.Result == CommandResult.OK)
                {
                    var data = ReaderTools.GetResponseData(readerCommand);
                    // Every OK answer is logged to the dump before its length is checked, so
                    // blocks of the wrong length also appear there.
                    currentCommand.CurrentChip.MemoryDumpItems.Add(BitConverter.ToString(data.ToArray()));
                    if (data.Count == 16) // Measure data contains 128 bit
                    {
                        var voltage = this.GetVoltage(new BitArray(data.ToArray()), currentCommand);
                        // last is true for the final block of the range. With a total of 10, the
                        // tenth block arrives with _iCountRead at 9, and 9 >= 10 - 1.
                        // GetTemperatures uses it to mark raw zero values in that block.
                        var last = this._iCountRead >= this._iSumToRead - 1;
                        var temps = this.GetTemperatures(new BitArray(data.ToArray()), currentCommand, voltage, last);

                        foreach (decimal item in temps)
                        {
                            // Each block yields its temperatures first, then one item flagged true
                            // that holds the voltage.
                            currentCommand.CurrentChip.ReadItems.Add(new ReaderMeasureItem(item, false));
                        }

                        currentCommand.CurrentChip.ReadItems.Add(new ReaderMeasureItem(voltage, true));
                        // Marks the read as good, so the next DoReading call steps PointerCurrent
                        // forward.
                        currentCommand.CurrentChip.LastReadingSuccess = true;
                        currentCommand.RetryCounter.Reset();
                        this._iCountRead++;

                        // Keeps the progress report from going past the total fixed in DoReading.
                        if (this._iCountRead > this._iSumToRead)
                        {
                            this._iCountRead = this._iSumToRead;
                        }

                        currentCommand.ReaderDataStatus(this._iCountRead, this._iSumToRead);
                    }
                    else
                    {
                        // A block of the wrong length counts as a failure; LastReadingSuccess set
                        // to false makes DoReading request the same block again.
                        currentCommand.RetryCounter.Increase();
                        currentCommand.CurrentChip.LastReadingSuccess = false;
                        if (currentCommand.RetryCounter.Value > this._retryLimit)
                        {
                            currentCommand.RetryCounter.Reset();
                            currentCommand.CurrentChip.Reset();
                            currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                            currentCommand.ErrorOccured(ReaderError.ReadChip_Read_RetryCounterFull, "");
                            currentCommand.ChangeState(LookForChipState.Instance);
                        }
                    }
                }
                else
                {
                    currentCommand.RetryCounter.Increase();
                    currentCommand.CurrentChip.LastReadingSuccess = false;
                    if (currentCommand.RetryCounter.Value > this._retryLimit)
                    {
                        currentCommand.RetryCounter.Reset();
                        currentCommand.CurrentChip.Reset();
                        currentCommand.ChipPresent(currentCommand.CurrentChip.Number, currentCommand.CurrentChip.PointerMismatch, currentCommand.CurrentChip);
                        currentCommand.ErrorOccured(ReaderError.ReadChip_Read_RetryCounterFull, readerCommand.Result.ToString());
                        currentCommand.ChangeState(LookForChipState.Instance);
                    }
                }

                currentCommand.CurrentCommandHandled();
            }
            else if (readerCommand.Command == CommandType.SPI_WRITE_WITH_RF_RESET)
            {
                // Any answer, whatever its Result, counts as the reset being done.
                this._bResetDone = true;
                currentCommand.CurrentCommandHandled();
            }
            else
            {
                // Any other command type is reported as an error. A lost reader leads back to the
                // reader search, and every other result leads to the chip search.
                currentCommand.ErrorOccured(ReaderError.ReadChip_Not_Implemented_Command, readerCommand.Command.ToString());
                if (readerCommand.Result == CommandResult.ERR_READER_LOST)
                {
                    currentCommand.ChangeState(LookForReaderState.Instance);
                }
                else
                {
                    currentCommand.ChangeState(LookForChipState.Instance);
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
            // Clearing the queue keeps commands from this state from being sent after the machine
            // has moved on.
            currentCommand.ClearQueue();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Does the reading.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="addCounter">if set to <c>true</c> [add counter].</param>
        private void DoReading(ICommand command, bool addCounter)
        {
            TheramonReaderCommand currentCommand = command as TheramonReaderCommand;

            // The pointer advances before the range checks, so after a failed block the same
            // pointer is requested again.
            if (addCounter)
            {
                currentCommand.CurrentChip.PointerCurrent += 1;
            }

            // A lower pointer above the upper one means the record wraps around the end of blocks
            // 0 to 959.
            if (currentCommand.CurrentChip.PointerLower > currentCommand.CurrentChip.PointerUpper)
            {
                if (this._iCountRead == 0 && this._iSumToRead == 0)
                {
                    // The total is fixed once, on the first call: with lower 950 and upper 5 this
                    // gives blocks 950 to 959 and 0 to 4, 960 - 950 + 5 = 15.
                    this._iSumToRead = 960 - currentCommand.CurrentChip.PointerLower;
                    this._iSumToRead += currentCommand.CurrentChip.PointerUpper;
                }

                // After a good read of block 959 the pointer steps to 960, which becomes 0, so
                // with an upper pointer of 5 the next request is block 0.
                if (currentCommand.CurrentChip.PointerCurrent > 959)
                {
                    currentCommand.CurrentChip.PointerCurrent = 0;
                }

                // Blocks from PointerLower to 959 are read first, then from 0 up to but not
                // including PointerUpper. A pointer that lies between the two sends nothing on
                // this call.
                if (currentCommand.CurrentChip.PointerCurrent >= currentCommand.CurrentChip.PointerLower)
                {
                    // The first two bytes of BitConverter.GetBytes form the address. On a
                    // little-endian machine, block 950 (0x03B6) goes out as B6 and then 03.
                    var bytesToSend = BitConverter.GetBytes(currentCommand.CurrentChip.PointerCurrent);

                    var cmd = new ReaderCommand(CommandType.READ_MEASURE_DATA, new List<byte> { bytesToSend[0], bytesToSend[1] });
                    currentCommand.SendCommand(cmd);
                }
                else if (currentCommand.CurrentChip.PointerCurrent < currentCommand.CurrentChip.PointerUpper)
                {
                    var bytesToSend = BitConverter.GetBytes(currentCommand.CurrentChip.PointerCurrent);

                    var cmd = new ReaderCommand(CommandType.READ_MEASURE_DATA, new List<byte> { bytesToSend[0], bytesToSend[1] });
                    currentCommand.SendCommand(cmd);
                }
                else if (currentCommand.CurrentChip.PointerCurrent == currentCommand.CurrentChip.PointerUpper)
                {
                    // Reaching PointerUpper ends reading without requesting that block. The
                    // collected items go out as data or as a dump, and the chip is cleared.
                    this._bReadingDone = true;

                    if (!this._doDump)
                    {
                        currentCommand.ReaderData(currentCommand.CurrentChip);
                    }
                    else
                    {
                        currentCommand.MemoryDump(
                            currentCommand.CurrentChip.ReadItems,
                            currentCommand.CurrentChip.PointerLower,
                            currentCommand.CurrentChip.PointerUpper,
                            currentCommand.CurrentChip.UserMemoryItems,
                            currentCommand.CurrentChip.MemoryDumpItems);
                    }

                    currentCommand.CurrentChip.Reset();
                }
            }
            else if (currentCommand.CurrentChip.PointerLower < currentCommand.CurrentChip.PointerUpper)
            {
                // For an unwrapped range the total is upper minus lower: lower 100 and upper 110
                // gives 10 blocks, 100 to 109, and the call that reaches 110 finishes.
                if (this._iCountRead == 0 && this._iSumToRead == 0)
                {
                    this._iSumToRead = currentCommand.CurrentChip.PointerUpper - currentCommand.CurrentChip.PointerLower;
                }

                if (currentCommand.CurrentChip.PointerCurrent < currentCommand.CurrentChip.PointerUpper)
                {
                    var bytesToSend = BitConverter.GetBytes(currentCommand.CurrentChip.PointerCurrent);

                    var cmd = new ReaderCommand(CommandType.READ_MEASURE_DATA, new List<byte> { bytesToSend[0], bytesToSend[1] });
                    currentCommand.SendCommand(cmd);
                }
                else if (currentCommand.CurrentChip.PointerCurrent == currentCommand.CurrentChip.PointerUpper)
                {
                    this._bReadingDone = true;
                    if (!this._doDump)
                    {
                        currentCommand.ReaderData(currentCommand.CurrentChip);
                    }
                    else
                    {
                        currentCommand.MemoryDump(
                            currentCommand.CurrentChip.ReadItems,
                            currentCommand.CurrentChip.PointerLower,
                            currentCommand.CurrentChip.PointerUpper,
                            currentCommand.CurrentChip.UserMemoryItems,
                            currentCommand.CurrentChip.MemoryDumpItems);
                    }

                    currentCommand.CurrentChip.Reset();
                }
            }
            else
            {
                // Equal pointers leave nothing to read, so reading ends at once with no block
                // requested and a total of 0.
                this._bReadingDone = true;

                if (!this._doDump)
                {
                    currentCommand.ReaderData(currentCommand.CurrentChip);
                }
                else
                {
                    currentCommand.MemoryDump(
                        currentCommand.CurrentChip.ReadItems,
                        currentCommand.CurrentChip.PointerLower,
                        currentCommand.CurrentChip.PointerUpper,
                        currentCommand.CurrentChip.UserMemoryItems,
                        currentCommand.CurrentChip.MemoryDumpItems);
                }

                currentCommand.CurrentChip.Reset();
            }
        }

        /// <summary>
        /// Calculates the voltage
        /// </summary>
        /// <param name="aBits">current bit</param>
        /// <param name="com">TheraMonReader command</param>
        /// <returns>Voltage</returns>
        private decimal GetVoltage(BitArray aBits, TheramonReaderCommand com)
        {
            // The bits pass through Helper.InvertBytes first; only indices 0 to 7, the voltage
            // byte, are read here.
            BitArray realBits = Helper.InvertBytes(aBits);
            decimal retVolt = 0;
            int iVolt = 0;
            int iIndicator = 1;
            bool firstBitSet = false;
            // Index 7 carries weight 1 and index 0 carries weight 128, so the loop builds the byte
            // from its lowest bit up.
            for (int i = 7; i >= 0; i--)
            {
                if (realBits[i])
                {
                    // Index 0 is the top bit of the voltage byte, its sign.
                    if (i == 0)
                    {
                        firstBitSet = true;
                    }

                    iVolt += iIndicator;
                }

                iIndicator *= 2;
            }

            if (firstBitSet)
            {
                // This applies two's complement: a raw 254 with the top bit set becomes 254 - 256
                // = -2.
                iVolt -= (int)Math.Pow(2, 8);
            }

            retVolt = iVolt;
            // The signed value is shifted by the chip's VoltageOffset and scaled by
            // VoltageIncrease. Math.Round on decimal rounds midpoints to even at two places.
            retVolt -= com.CurrentChip.VoltageOffset;
            retVolt = Math.Round(retVolt / com.CurrentChip.VoltageIncrease, 2);
            return retVolt;
        }

        /// <summary>
        /// Calculates the temperatures.
        /// </summary>
        /// <param name="bits">The bits.</param>
        /// <param name="com">The com.</param>
        /// <param name="currentVoltage">The current voltage.</param>
        /// <param name="isLast">if set to <c>true</c> [is last].</param>
        /// <returns>
        /// All items
        /// </returns>
        private IEnumerable<decimal> GetTemperatures(BitArray bits, TheramonReaderCommand com, decimal currentVoltage, bool isLast)
        {
            List<decimal> returnValue = new List<decimal>();

            BitArray realBits = Helper.InvertBytes(bits);
            // Integer division: with a bit length of 12, each block holds 10 values.
            int countBits = 120 / com.TemperatureBitlen; // 128 bit of measure data - 8 bit for voltage = 120 bit for temperatures
            // The offset of 8 skips indices 0 to 7, which hold the voltage.
            int indicator = 8;    // current bit in byteN
            for (int count1 = countBits; count1 > 0; count1--)
            {
                // Values are taken from the end of the block backwards. With a length of 12,
                // count1 10 reads indices 127 down to 116 and count1 1 reads 19 down to 8, so the
                // first item returned comes from the highest indices.
                int currentPosition = (count1 * com.TemperatureBitlen) + indicator - 1; // get last bit in byte
                int cAllTemp = 0;
                int indBit = 1;
                int power = 0;
                bool firstBitSet = false;
                // Within a value the highest index has weight 1, and the lowest index is the sign
                // bit.
                for (int count2 = currentPosition; count2 > currentPosition - com.TemperatureBitlen; count2--)
                {
                    power++;
                    if (realBits[count2])
                    {
                        if (count2 == currentPosition - com.TemperatureBitlen + 1)
                        {
                            firstBitSet = true;
                        }

                        cAllTemp += indBit;
                    }

                    indBit *= 2;
                }

                if (firstBitSet)
                {
                    // Two's complement for the configured length: with 12 bits, a raw 4095 with
                    // the sign bit set becomes 4095 - 4096 = -1.
                    cAllTemp -= (int)Math.Pow(2, com.TemperatureBitlen);
                }

                // Zero is treated as an error only in the last block; in other blocks it is
                // converted like any other raw value.
                if (cAllTemp == 0 && isLast)
                {
                    returnValue.Add(-100); // there is no -100°C in nature, so this is the error symbol
                }
                else
                {
                    // The raw value is shifted by TemperatureOffset and scaled by
                    // TemperatureIncrease. It is then corrected by the difference between the
                    // block's voltage and the command's reference Voltage, multiplied by
                    // TemperatureVoltageCompensation and scaled the same way.
                    cAllTemp -= com.CurrentChip.TemperatureOffset;
                    var temperatureValue = Math.Round(cAllTemp / com.CurrentChip.TemperatureIncrease, 2);
                    var lastTemperatureValue = Math.Round(temperatureValue + (((currentVoltage - com.Voltage) * com.CurrentChip.TemperatureVoltageCompensation) / com.CurrentChip.TemperatureIncrease), 2);
                    returnValue.Add(lastTemperatureValue);
                }
            }

            return returnValue;
        }
        #endregion
    }
}
