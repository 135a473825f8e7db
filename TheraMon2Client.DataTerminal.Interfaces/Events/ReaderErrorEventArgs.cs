/*
 * Event data pairing a ReaderError code with a free-text Information string, both publicly
 * settable.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class ReaderErrorEventArgs : EventArgs
    {
        public ReaderError Error { get; set; }
        public string Information { get; set; }

        public ReaderErrorEventArgs(ReaderError error, string info)
        {
            Error = error;
            Information = info;
        }
    }

    /// <summary>
    /// Members have no explicit values, so Unknown is 0 and also default(ReaderError); the rest
    /// follow as 1 to 10 in declaration order, and reordering them shifts those numbers.
    /// </summary>
    public enum ReaderError
    {
        Unknown,
        LookForChip_Not_Implemented_Command,
        ReadChip_Flush_RetryCounterFull,
        ReadChip_InventoryFailed,
        ReadChip_ForceFieldLow,
        ReadChip_Read_RetryCounterFull,
        ReadChip_Not_Implemented_Command,
        FirstPointer_Read_RetryCounterFull,
        FirstPointer_WriteFailed,
        FirstPointer_Not_Implemented_Command,
        SoftReset_Not_Implemented
    }
}
