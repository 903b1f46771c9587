/*
 * User call states. JoinedCall is 0, the default value.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    public enum UserCallStatus
    {
        JoinedCall,
        LeftCall,
        InCall,
        OnCall,
        Timeout
    }
}
