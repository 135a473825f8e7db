/*
 * Event data with a Type string and a HasError flag, both copied unchecked and publicly settable
 * afterwards.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class LockedEventArgs : EventArgs
    {
        public string Type { get; set; }
        public bool HasError { get; set; }

        public LockedEventArgs(string cType, bool bHasError)
        {
            Type = cType;
            HasError = bHasError;
        }
    }
}
