/*
 * One log line: its time, entry type and text.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.Log
{
    public class LogEntry
    {
        public DateTime Time { get; set; }
        public LogEntryType Type { get; set; }
        public string Text { get; set; }
    }
}
