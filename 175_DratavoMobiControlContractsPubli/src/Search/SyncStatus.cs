namespace Dratavo.MobiControl.Contracts.PublicApi.Search
{
    /// <summary>
    /// Describes the synchronization status of Services.
    /// </summary>
    public enum SyncStatus : byte
    {
        Running = 0,
        Completed = 1,
        Failed = 2,
        Terminated = 3,
        Aborted = 4
    }
}
