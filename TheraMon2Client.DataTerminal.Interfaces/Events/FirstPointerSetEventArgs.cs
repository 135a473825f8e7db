/*
 * Event data reporting a serial string and an error flag; the constructor takes the serial first,
 * then the flag.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class FirstPointerSetEventArgs : EventArgs
    {
        public bool HasError { get; set; }
        public string Serial { get; set; }

        public FirstPointerSetEventArgs(string serial, bool bHasError)
        {
            Serial = serial;
            HasError = bHasError;
        }
    }
}
