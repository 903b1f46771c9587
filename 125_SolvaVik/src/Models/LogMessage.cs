/*
 * Log entry holding a severity level, Info by default, and its message text.
 */
using SolvaVik.Enums;

namespace SolvaVik.Models;

public class LogMessage
{
    public LogLevel Level { get; set; } = LogLevel.Info;
    public string Message { get; set; } = string.Empty;
}
