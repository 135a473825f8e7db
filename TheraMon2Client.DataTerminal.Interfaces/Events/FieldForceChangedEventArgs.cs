/*
 * Event data carrying one decimal Force value, copied from the constructor with no range check.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class FieldForceChangedEventArgs : EventArgs
    {
        public decimal Force { get; set; }

        public FieldForceChangedEventArgs(decimal dForce)
        {
            Force = dForce;
        }
    }
}
