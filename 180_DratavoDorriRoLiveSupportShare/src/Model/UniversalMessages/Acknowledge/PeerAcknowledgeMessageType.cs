/*
 * Kinds of message a peer acknowledgement refers to. CallInvite is 0.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge
{
    public enum PeerAcknowledgeMessageType
    {
        CallInvite,
        RoomUpdateActivity,
        SrChange,
        BuddyCall,
        RoomUpdated,
        UpdateActivityTime
    }
}
