/*
 * Log severity levels by position: Information 0, Warning 1, Error 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Logs
{
    public enum LogSeverity
    {
        Information = 0,
        Warning,
        Error,
    }
}
