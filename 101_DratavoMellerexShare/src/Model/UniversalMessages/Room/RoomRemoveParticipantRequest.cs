/*
 * Room message naming, by id, the single participant to remove.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomRemoveParticipantRequest: RoomMessage
    {
        public Guid ParticipantId { get; set; }
    }
}
