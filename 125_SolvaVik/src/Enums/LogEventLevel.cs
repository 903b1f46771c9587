namespace SolvaVik.Enums;

/// <summary>
/// Specifies the severity levels for log events.
/// </summary>
/// <remarks>Use LogEventLevel to indicate the importance or impact of log messages. This enumeration helps
/// categorize events from most detailed diagnostic information to critical failures, enabling effective filtering and
/// monitoring of logs.</remarks>
public enum LogEventLevel
{
    /// <summary>
    /// Ordered from most detailed to most severe; HandleLogLevelChange maps each to an extensions
    /// level.
    /// </summary>
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}
