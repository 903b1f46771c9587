/*
 * Content status stored as a short. Members are not in value order: negatives mark failures and
 * Unknown, and 100 and 101 are removal states.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    /// <summary>
    /// User specific status of the content
    /// </summary>
    public enum ContentStatus : short
    {
        DownloadFail = -2,

        Unknown = -1,

        Downloaded = 0,

        OnDemand = 1,

        Downloading = 2,

        Viewed = 3,

        NotUntil = 4,

        Expired = 5,

        PendingRemove = 101,

        Removed = 100,

        DownloadFailInsufficientStorage = -4
    }
}
