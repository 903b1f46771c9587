/*
 * Request to join a room, naming it by its id.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatJoinRoomRequest : MellerexMessage
    {
        public Guid RoomId { get; set; }
    }
}
