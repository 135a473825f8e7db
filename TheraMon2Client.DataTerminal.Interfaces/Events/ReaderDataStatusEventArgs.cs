/*
 * Progress data with Current and Max counts; private setters fix both after construction,
 * unchecked against each other.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class ReaderDataStatusEventArgs : EventArgs
    {
        public int Current { get; private set; }
        public int Max { get; private set; }

        public ReaderDataStatusEventArgs(int current, int max)
        {
            Current = current;
            Max = max;
        }
    }
}
