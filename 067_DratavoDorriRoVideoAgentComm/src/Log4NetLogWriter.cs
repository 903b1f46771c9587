/*
 * Forwards log entries from the communication library to a log4net logger, mapping each LogType to
 * a matching log4net level.
 */
using System;
using static Dratavo.Comm.Log;

namespace Dratavo.DorriRo.VideoAgent.Comm;

/// <summary>
/// Forwards communication library logs to Log4Net instance.
/// </summary>
public class Log4NetLogWriter: ILogWriter
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Log4NetLogWriter));

    /// <summary>
    /// Only the message is passed on; the time stamp and categories arguments are not used.
    /// </summary>
    public void WriteLogEntry(LogType type, string message, DateTime timeStamp, string? categories = null)
    {
        // A LogType with no case below is not logged.
        switch (type)
        {
            case LogType.Debug:
                Log.Debug(message);
                break;
            case LogType.Info:
            // Notice entries are written at log4net's Info level.
            case LogType.Notice:
                Log.Info(message);
                break;
            case LogType.Warn:
                Log.Warn(message);
                break;
            case LogType.Error:
                Log.Error(message);
                break;
        }
    }
}
