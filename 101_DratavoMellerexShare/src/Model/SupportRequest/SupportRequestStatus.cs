/*
 * Support request lifecycle states, from New at 0 through Closed at 2.
 */
namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public enum SupportRequestStatus
    {
        New = 0,
        InProgress = 1,
        Closed = 2,
    }
}
