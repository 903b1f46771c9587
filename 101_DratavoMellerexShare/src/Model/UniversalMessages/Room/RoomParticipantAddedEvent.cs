/*
 * Room message listing added participant ids, with a flag set when the addition is a transfer.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomParticipantAddedEvent : RoomMessage
    {
        public IEnumerable<Guid> Participants { get; set; }
        public bool IsTransfer { get; set; }
    }
}
