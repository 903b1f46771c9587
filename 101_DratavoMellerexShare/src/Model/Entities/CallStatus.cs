/*
 * Call states; Active, not New, is zero and thus the default.
 */
namespace Dratavo.Mellerex.Share.Model.Entities
{
    public enum CallStatus
    {
        Active = 0,
        Expired = 1,
        New = 2,
    }
}
