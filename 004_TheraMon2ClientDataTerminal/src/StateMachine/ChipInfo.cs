using System.Collections.Generic;
using TheraMon2Client.DataTerminal.Interfaces;

namespace TheraMon2Client.DataTerminal.StateMachine
{
    /// <summary>
    /// What the states have learnt about the chip on the reader: its number, the activation and
    /// calibration words, the pointers of the last status and the items read so far.
    /// </summary>
    public class ChipInfo
    {
        public string Number { get; set; }
        public List<byte> Id { get; set; }

        public int PointerLower { get; set; }
        public int PointerUpper { get; set; }
        public int PointerCurrent { get; set; }
        public int PointerLowerOriginal { get; set; }
        public int PointerUpperOriginal { get; set; }

        public bool LastReadingSuccess { get; set; }

        public List<string> UserMemoryItems { get; set; }
        public List<string> MemoryDumpItems { get; set; }
        public List<ReaderMeasureItem> ReadItems { get; set; }

        public int TemperatureOffset { get; set; }
        public decimal TemperatureIncrease { get; set; }
        public decimal TemperatureVoltageCompensation { get; set; }
        public int VoltageOffset { get; set; }
        public decimal VoltageIncrease { get; set; }

        public bool SamplingActivated { get; set; }
        public bool PointerUsed { get; set; }
        public bool PointerMismatch { get; set; }
        public bool PointerOverflow { get; set; }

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
