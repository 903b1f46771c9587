/*
 * Call membership changes; default(UserCallStatus) is JoinedCall, because JoinedCall has ordinal
 * 0.
 */
namespace Dratavo.Mellerex.Share.PubSub.Contract.Events
{
    public enum UserCallStatus
    {
        JoinedCall,
        LeftCall
    }
}
