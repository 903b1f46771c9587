/*
 * Groups log entries under one log session identifier so they are sent together.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Log;

public class LogBatch
{
    public string LogSessionId { get; set; }
    public LogEntry[] Entries { get; set; }
}
