/*
 * Event data bundling a chip identifier, a pointer-mismatch flag and a ReaderDataChipInfo, copied
 * in without checks.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class ChipPresentEventArgs : EventArgs
    {
        public string ChipId { get; set; }
        public bool PointerMismatch { get; set; }
        public ReaderDataChipInfo ChipInfo { get; set; }

        public ChipPresentEventArgs(string chipId, bool pointerMismatch, ReaderDataChipInfo chipInfo)
        {
            ChipId = chipId;
            // Stored separately from ChipInfo.PointerMismatch; the constructor does not keep the
            // two equal.
            PointerMismatch = pointerMismatch;
            ChipInfo = chipInfo;
        }
    }
}
