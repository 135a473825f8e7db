/*
 * Event data carrying one flag, ReaderIsPresent, copied from the constructor argument and publicly
 * settable.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class ReaderPresentEventArgs : EventArgs
    {
        public bool ReaderIsPresent { get; set; }

        public ReaderPresentEventArgs(bool bValue)
        {
            ReaderIsPresent = bValue;
        }
    }
}
