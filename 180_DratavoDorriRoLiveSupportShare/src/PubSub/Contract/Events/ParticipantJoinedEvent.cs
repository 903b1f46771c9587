/*
 * Event payload carrying the room, an optional user and how they joined.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

public class ParticipantJoinedEvent: BaseEvent
{
    public Guid RoomId { get; set; }
    public Guid? UserId { get; set; }
    public JoinType JoinType { get; set; }
}
