using System.Collections.Generic;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Interfaces.Events;

namespace TheraMon2Client.DataTerminal.StateMachine
{
    /// <summary>
    /// What the states have learnt about the chip on the reader: the fields its snapshot
    /// ReaderDataChipInfo reports, its id bytes and the items read so far.
    /// </summary>
    public class ChipInfo : ReaderDataChipInfo
    {
        public List<byte> Id { get; set; }
        public List<string> MemoryDumpItems { get; set; }
        public List<ReaderMeasureItem> ReadItems { get; set; }

        public ChipInfo()
        {
            Reset();
        }

        /// <summary>
        /// Forgets the chip. The lists are replaced, not cleared, so lists already handed to event
        /// subscribers keep their items.
        /// </summary>
        public void Reset()
        {
            Number = "";
            Id = new List<byte>();
            PointerLower = PointerUpper = PointerCurrent = PointerLowerOriginal = PointerUpperOriginal = 0;
            LastReadingSuccess = false;
            UserMemoryItems = new List<string>();
            MemoryDumpItems = new List<string>();
            ReadItems = new List<ReaderMeasureItem>();
            TemperatureOffset = VoltageOffset = 0;
            TemperatureIncrease = TemperatureVoltageCompensation = VoltageIncrease = 0;
            SamplingActivated = PointerUsed = PointerMismatch = PointerOverflow = false;
        }
    }
}
