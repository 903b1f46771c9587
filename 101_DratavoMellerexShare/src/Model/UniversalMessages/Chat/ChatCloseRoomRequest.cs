/*
 * Request that names the room to close only by its id.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatCloseRoomRequest : MellerexMessage
    {
        public Guid RoomId { get; set; }
    }
}
