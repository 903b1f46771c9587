/*
 * Carries one participant id; unlike room messages, it has no RoomId.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomGetOrCreateRequest: MellerexMessage
    {
        public Guid ParticipantId { get; set; }
    }
}
