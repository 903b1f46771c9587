/*
 * Log levels numbered from Verbose 0 up to Error 5.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Log
{
    public enum LogEntryType
    {
        Verbose,
        Success,
        Debug,
        Info,
        Warn,
        Error
    }
}
