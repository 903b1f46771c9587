/*
 * Session events numbered by position from SessionStarted 0 to RoomCreated 17. None is 13, not 0,
 * so an unset value reads as SessionStarted. Inserting a member renumbers every later one.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat
{
    public enum InLineSessionEvent
    {
        SessionStarted,
        ParticipantJoined,
        ParticipantRemoved,
        ParticipantLeft,
        CallStarted,
        CallEnded,
        MissedCall,
        SessionEnded,
        OwnerChanged,
        RoomTransferred,
        AssigneeChanged,
        CallMissed,
        ChangedRoomOwner,
        None,
        ParticipantAdded,
        ParticipantExcluded,
        ParticipantInvited,
        RoomCreated
    }
}
