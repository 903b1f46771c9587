/*
 * Room message listing the participant ids removed from the room.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomParticipantRemovedEvent : RoomMessage
    {
        public IEnumerable<Guid> Participants { get; set; }
    }
}
