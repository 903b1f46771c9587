/*
 * A batch of log entries sent together under one log session id.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.Share.Model.Log
{
    public class LogBatch
    {
        public string LogSessionId { get; set; }
        public LogEntry[] Entries { get; set; }
    }
}
