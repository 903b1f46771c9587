/*
 * Log entry levels, from Verbose at 0 up to Error at 5.
 */
namespace Dratavo.Mellerex.Share.Model.Log
{
    public enum LogEntryType
    {
        Verbose = 0,
        Success,
        Debug,
        Info,
        Warn,
        Error
    }
}
