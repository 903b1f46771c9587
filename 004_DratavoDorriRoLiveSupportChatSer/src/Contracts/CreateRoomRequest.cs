/*
 * Wraps the room constraints a caller supplies when asking to create a room.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts
{
    public class CreateRoomRequest
    {
        public RoomConstraints Constraints { get; set; }
    }
}
