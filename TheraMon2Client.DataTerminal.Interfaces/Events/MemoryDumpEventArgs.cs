/*
 * Event data with the same pointers, measurement list and user-memory strings as
 * ReaderDataEventArgs, but with a list of memory-dump strings in place of chip information.
 */
using System;
using System.Collections.Generic;

namespace TheraMon2Client.DataTerminal.Interfaces.Events
{
    public class MemoryDumpEventArgs : EventArgs
    {
        public List<ReaderMeasureItem> Items { get; set; }
        public List<string> UserMemoryItems { get; set; }
        public List<string> MemoryDumpItems { get; set; }
        public int FirstPointer { get; set; }
        public int NextPointer { get; set; }

        /// <summary>
        /// Both string lists are adjacent parameters, so swapping them still compiles; memoryItems
        /// becomes UserMemoryItems and memoryDumpItems becomes MemoryDumpItems.
        /// </summary>
        public MemoryDumpEventArgs(List<ReaderMeasureItem> items, int firstPointer, int nextPointer, List<string> memoryItems, List<string> memoryDumpItems)
        {
            Items = items;
            FirstPointer = firstPointer;
            NextPointer = nextPointer;
            UserMemoryItems = memoryItems;
            MemoryDumpItems = memoryDumpItems;
        }
    }
}
