/*
 * Queue statuses: Disabled 0, Enabled 1, Deleted 2, and Paused 3.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    public enum SupportRequestQueueStatus
    {
        Disabled = 0,
        Enabled = 1,
        Deleted = 2,
        Paused
    }
}
