/*
 * Event data with a byte list Result, a Type string and a HasError flag.
 */
using System;
using System.Collections.Generic;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class WordReadEventArgs : EventArgs
    {
        public List<byte> Result { get; set; }
        public string Type { get; set; }
        public bool HasError { get; set; }

        public WordReadEventArgs(List<byte> aResult, string cType, bool bHasError)
        {
            // Stored by reference, so later changes to the caller's list show here.
            Result = aResult;
            Type = cType;
            HasError = bHasError;
        }
    }
}
