/*
 * Reply to an invite, carrying the id of the room.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatInviteResponse : MellerexMessage
    {
        public Guid RoomId { get; set; }
    }
}
