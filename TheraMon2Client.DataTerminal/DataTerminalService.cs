using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.StateMachine;
using TheraMon2Client.DataTerminal.StateMachine.States;

namespace TheraMon2Client.DataTerminal
{
    /// <summary>
    /// Runs the reader's state machine: a timer calls the current state's Execute every interval,
    /// the reader's replies reach the states through TheramonReaderCommand, and every operation
    /// switches to the state that carries it out. The command's events are raised again here.
    /// </summary>
    public class DataTerminalService : IDataTerminalService
    {
        /// <summary>
        /// Ticks a port may stay silent to the reader's status request before the search moves on
        /// to the next port.
        /// </summary>
        private const int SilentPortTicks = 20;

        private readonly TheramonReaderCommand _command;
        private readonly Timer _timer;
        private readonly object _tick = new object();
        private int _interval = 50;
        private bool _running;
        private int _silentTicks;

        public event EventHandler<ReaderPresentEventArgs> OnReaderPresentChanged;
        public event EventHandler<FieldForceChangedEventArgs> OnFieldForceChanged;
        public event EventHandler<ChipPresentEventArgs> OnChipPresentChanged;
        public event EventHandler<ReaderErrorEventArgs> OnReaderError;
        public event EventHandler<ReaderDataEventArgs> OnReaderDataChanged;
        public event EventHandler<MemoryDumpEventArgs> OnMemoryDumpChanged;
        public event EventHandler<ReaderDataStatusEventArgs> OnReaderDataStatusChanged;
        public event EventHandler<WordReadEventArgs> OnWordRead;
        public event EventHandler<WordWrittenEventArgs> OnWordWritten;
        public event EventHandler<WordWrittenEventArgs> OnWordWrittenAndLocked;
        public event EventHandler<ActivatedEventArgs> OnActivated;
        public event EventHandler<FirstPointerSetEventArgs> OnFirstPointerSet;
        public event EventHandler<LockedEventArgs> OnLocked;

        public DataTerminalService()
        {
            _command = new TheramonReaderCommand(new Reader.Reader(115200));
            _command.OnReaderPresentChanged += (s, e) => OnReaderPresentChanged?.Invoke(this, e);
            _command.OnFieldForceChanged += (s, e) => OnFieldForceChanged?.Invoke(this, e);
            _command.OnChipPresentChanged += (s, e) => OnChipPresentChanged?.Invoke(this, e);
            _command.OnReaderError += (s, e) => OnReaderError?.Invoke(this, e);
            _command.OnReaderDataChanged += (s, e) => OnReaderDataChanged?.Invoke(this, e);
            _command.OnMemoryDumpChanged += (s, e) => OnMemoryDumpChanged?.Invoke(this, e);
            _command.OnReaderDataStatusChanged += (s, e) => OnReaderDataStatusChanged?.Invoke(this, e);
            _command.OnWordRead += (s, e) => OnWordRead?.Invoke(this, e);
            _command.OnWordWritten += (s, e) => OnWordWritten?.Invoke(this, e);
            _command.OnWordWrittenAndLocked += (s, e) => OnWordWrittenAndLocked?.Invoke(this, e);
            _command.OnActivated += (s, e) => OnActivated?.Invoke(this, e);
            _command.OnFirstPointerSet += (s, e) => OnFirstPointerSet?.Invoke(this, e);
            _command.OnLocked += (s, e) => OnLocked?.Invoke(this, e);
            _timer = new Timer(Tick);
        }

        /// <summary>
        /// One step of the state machine. A step still running (a handler may wait on a dialog)
        /// makes the next ticks pass.
        /// </summary>
        private void Tick(object state)
        {
            if (!Monitor.TryEnter(_tick))
            {
                return;
            }

            try
            {
                if (!_running)
                {
                    return;
                }

                var search = _command.CurrentState as LookForReaderState;
                if (search == null || !search.IsTryingPort())
                {
                    _silentTicks = 0;
                }
                else if (++_silentTicks > SilentPortTicks)
                {
                    search.SetRemoveStep();
                }

                _command.CurrentState.Execute(_command);
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }
            finally
            {
                Monitor.Exit(_tick);
            }
        }

        public void StartReader()
        {
            _running = true;
            _command.ChangeState(LookForReaderState.Instance);
            _timer.Change(_interval, _interval);
        }

        public void StopReader()
        {
            _running = false;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _command.Reader.Close();
        }

        public bool IsReaderRunning()
        {
            return _running;
        }

        public void SetIntervall(int value)
        {
            _interval = value;
            if (_running)
            {
                _timer.Change(value, value);
            }
        }

        /// <summary>
        /// The reader's texts and events come on threads that are not the caller's (the timer's,
        /// the serial port's), so the culture becomes the default of every thread.
        /// </summary>
        public void SetCulture(CultureInfo culture)
        {
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// The chip keeps the first pointer; the next pointer is where the following read starts.
        /// </summary>
        public void SetPointer(int firstPointer, int nextPointer)
        {
            SetFirstPointerState.Instance.SetNextPointer(nextPointer);
            _command.ChangeState(SetFirstPointerState.Instance);
        }

        /// <summary>
        /// The chip is forgotten first, so the chip on the reader is read afresh (an activation
        /// done meanwhile included).
        /// </summary>
        public void LookForChip()
        {
            _command.ResetChip();
            _command.ChangeState(LookForChipState.Instance);
        }

        public void WriteWord(List<byte> payload, string type, byte address)
        {
            WriteWordState.Instance.SetPayloadAndType(payload, type, address);
            _command.ChangeState(WriteWordState.Instance);
        }

        public void WriteAndLockWord(List<byte> payload, string type, byte address)
        {
            WriteAndLockWordState.Instance.SetPayloadAndType(payload, type, address);
            _command.ChangeState(WriteAndLockWordState.Instance);
        }

        public void ReadWord(string type, byte address)
        {
            ReadWordState.Instance.SetAddressAndType(type, address);
            _command.ChangeState(ReadWordState.Instance);
        }

        public void LockWord(string type, byte address)
        {
            LockWordState.Instance.SetAddressAndType(type, address);
            _command.ChangeState(LockWordState.Instance);
        }

        public void ActivateChip()
        {
            _command.ChangeState(ActivateState.Instance);
        }

        public void DoSoftReset()
        {
            _command.ChangeState(SoftResetState.Instance);
        }

        public void ReadData(bool doMemoryDump)
        {
            ReadMeasureDataState.Instance.SetMemoryDump(doMemoryDump);
            _command.ChangeState(ReadMeasureDataState.Instance);
        }

        public bool IsChipActivated()
        {
            return _command.CurrentChip.SamplingActivated;
        }
    }
}
