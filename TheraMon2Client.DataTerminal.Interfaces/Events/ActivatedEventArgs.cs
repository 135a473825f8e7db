/*
 * Event data carrying a single HasError flag, copied from the constructor and publicly settable.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class ActivatedEventArgs : EventArgs
    {
        public bool HasError { get; set; }

        public ActivatedEventArgs(bool bHasError)
        {
            HasError = bHasError;
        }
    }
}
