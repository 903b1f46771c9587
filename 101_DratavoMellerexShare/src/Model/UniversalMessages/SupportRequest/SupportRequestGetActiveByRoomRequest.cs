/*
 * Query body listing the room ids whose active support requests are wanted.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestGetActiveByRoomRequest : MellerexMessage
    {
        public IEnumerable<Guid> RoomIds { get; set; }
    }
}
