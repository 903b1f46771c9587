namespace Dratavo.MobiControl.Contracts.PublicApi.Logs
{
    /// <summary>
    /// Describes the source of an operation log entry.
    /// </summary>
    public enum LogSource
    {
        User = 1,
        Device,
        Server,
        System
    }
}
