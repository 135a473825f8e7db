/*
 * Event data carrying measurement items, user-memory strings, first and next pointers, and a
 * ReaderDataChipInfo describing the chip. The constructor stores each reference as given, so null
 * lists or a null chip info pass straight through to handlers.
 */
using System;
using System.Collections.Generic;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class ReaderDataEventArgs : EventArgs
    {
        public List<ReaderMeasureItem> Items { get; set; }
        public List<string> UserMemoryItems { get; set; }

        public int FirstPointer { get; set; }
        public int NextPointer { get; set; }
        public ReaderDataChipInfo ReaderDataChipInfo { get; set; }

        public ReaderDataEventArgs(List<ReaderMeasureItem> items, int firstPointer, int nextPointer, List<string> memoryItems, ReaderDataChipInfo readerDataChipInfo)
        {
            Items = items;
            FirstPointer = firstPointer;
            NextPointer = nextPointer;
            UserMemoryItems = memoryItems;
            ReaderDataChipInfo = readerDataChipInfo;
        }
    }

    /// <summary>
    /// Has no constructor, so until assigned every int is 0, every bool is false, and Number and
    /// UserMemoryItems are null.
    /// </summary>
    public class ReaderDataChipInfo
    {
        public string Number { get; set; }

        public int PointerLower { get; set; }
        public int PointerUpper { get; set; }
        public int PointerCurrent { get; set; }
        /// <summary>
        /// The Original pair are separate properties from PointerLower and PointerUpper; nothing
        /// here links their values.
        /// </summary>
        public int PointerLowerOriginal { get; set; }
        public int PointerUpperOriginal { get; set; }

        public bool LastReadingSuccess { get; set; }

        /// <summary>
        /// Independent of ReaderDataEventArgs.UserMemoryItems; neither constructor copies one into
        /// the other.
        /// </summary>
        public List<string> UserMemoryItems { get; set; }

        public int TemperatureOffset { get; set; }
        public decimal TemperatureIncrease { get; set; }
        public decimal TemperatureVoltageCompensation { get; set; }

        public int VoltageOffset { get; set; }
        public decimal VoltageIncrease { get; set; }

        public bool SamplingActivated { get; set; }

        public bool PointerUsed { get; set; }
        public bool PointerMismatch { get; set; }
        public bool PointerOverflow { get; set; }

        public int ItemCount { get; set; }
    }
}
