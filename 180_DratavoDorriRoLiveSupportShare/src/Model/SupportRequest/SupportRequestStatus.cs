/*
 * New, InProgress and Closed are fixed at 0–2. Accepted, Cleared, NotAssigned and Pending continue
 * at 3 through 6.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    public enum SupportRequestStatus
    {
        New = 0,
        InProgress = 1,
        Closed = 2,
        Accepted,
        Cleared,
        NotAssigned,
        Pending
    }
}
