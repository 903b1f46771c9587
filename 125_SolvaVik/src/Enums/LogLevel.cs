/*
 * Severity values carried by LogMessage; LogHandler maps each one to an ILogger call.
 */
namespace SolvaVik.Enums;

public enum LogLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error
}
