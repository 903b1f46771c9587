/*
 * A single log line: its timestamp, its entry type and its text.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Log;

public class LogEntry
{
    public DateTime Time { get; set; }
    public LogEntryType Type { get; set; }
    public string Text { get; set; }
}
