/*
 * Forwards comm library log entries to a log4net logger. Debug, Warning and Error map to the
 * matching log4net levels and Communication is logged as Info. The timestamp and categories are
 * ignored, and types outside these cases are not logged.
 */
using Dratavo.Comm.Log;

namespace Dratavo.DorriRo.VideoAgent.Comm;

/// <summary>
/// Proxy log writer for passing Dratavo.Comm logs to our log4net logger.
/// </summary>
public class Log4NetLogWriter : ILogWriter
{
    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(typeof(Log4NetLogWriter));

    public void WriteLogEntry(LogType type, string message, DateTime timeStamp, string? categories = null)
    {
        switch (type)
        {
            case LogType.Debug:
                Log.Debug(message);
                break;
            case LogType.Info:
            case LogType.Communication:
                Log.Info(message);
                break;
            case LogType.Warning:
                Log.Warn(message);
                break;
            case LogType.Error:
                Log.Error(message);
                break;
        }
    }
}
