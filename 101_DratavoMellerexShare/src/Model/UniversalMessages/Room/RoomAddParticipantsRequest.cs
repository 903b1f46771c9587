/*
 * Room message carrying the participant entries to add to the room named by RoomId.
 */
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomAddParticipantsRequest : RoomMessage
    {
        public IEnumerable<RoomParticipant> Participants { get; set; }
    }
}
