/*
 * Contract for a reader service whose commands are methods and whose results come back through
 * events. Apart from IsReaderRunning and IsChipActivated, every method returns void, so chip data,
 * errors and progress can reach a caller only through the events it has subscribed to.
 */
using System;
using System.Collections.Generic;
using TheraMon2Client.DataTerminal.Interfaces.Events;

namespace TheraMon2Client.DataTerminal.Interfaces
{
    public interface IDataTerminalService
    {
        event EventHandler<ReaderPresentEventArgs> OnReaderPresentChanged;
        event EventHandler<FieldForceChangedEventArgs> OnFieldForceChanged;
        event EventHandler<ChipPresentEventArgs> OnChipPresentChanged;
        event EventHandler<ReaderErrorEventArgs> OnReaderError;
        event EventHandler<ReaderDataEventArgs> OnReaderDataChanged;
        event EventHandler<MemoryDumpEventArgs> OnMemoryDumpChanged;
        event EventHandler<ReaderDataStatusEventArgs> OnReaderDataStatusChanged;
        event EventHandler<WordReadEventArgs> OnWordRead;
        event EventHandler<WordWrittenEventArgs> OnWordWritten;
        /// <summary>
        /// Shares WordWrittenEventArgs with OnWordWritten, so a handler wired to both cannot tell
        /// them apart from the arguments alone.
        /// </summary>
        event EventHandler<WordWrittenEventArgs> OnWordWrittenAndLocked;
        event EventHandler<ActivatedEventArgs> OnActivated;
        event EventHandler<FirstPointerSetEventArgs> OnFirstPointerSet;
        event EventHandler<LockedEventArgs> OnLocked;

        void StartReader();
        void StopReader();

        bool IsReaderRunning();

        void SetPointer(int firstPointer, int nextPointer);

        void LookForChip();

        /// <summary>
        /// Addresses are typed byte, so only 0 through 255 can be passed.
        /// </summary>
        void WriteWord(List<byte> payload, string type, byte address);
        void WriteAndLockWord(List<byte> payload, string type, byte address);
        void ReadWord(string type, byte address);
        void LockWord(string type, byte address);
        void ActivateChip();
        void DoSoftReset();

        void ReadData(bool doMemoryDump);

        bool IsChipActivated();

        void SetCulture(System.Globalization.CultureInfo culture);
        void SetIntervall(int value);
    }
}
