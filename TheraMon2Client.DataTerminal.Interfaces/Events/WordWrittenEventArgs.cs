/*
 * Event data with a Type string and a HasError flag; IDataTerminalService uses it for both
 * OnWordWritten and OnWordWrittenAndLocked.
 */
using System;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class WordWrittenEventArgs : EventArgs
    {
        public string Type { get; set; }
        public bool HasError { get; set; }

        public WordWrittenEventArgs(string cType, bool bHasError)
        {
            Type = cType;
            HasError = bHasError;
        }
    }
}
