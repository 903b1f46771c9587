/*
 * Room creation request that carries only the RoomConstraints for the new room.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatCreateRoomRequest : MellerexMessage
    {
        public RoomConstraints Constraints { get; set; }
    }
}
