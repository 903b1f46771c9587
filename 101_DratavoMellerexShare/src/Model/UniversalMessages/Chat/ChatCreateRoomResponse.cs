/*
 * Reply to room creation that carries the new room's id.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatCreateRoomResponse : MellerexMessage
    {
        public Guid RoomId { get; set; }
    }
}
