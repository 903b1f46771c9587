/*
 * Log severities in ascending order, so a numeric comparison filters by level.
 */
namespace Domain.Enums;

public enum LogLevels {
    Verbose = 0,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Fatal = 5
}
