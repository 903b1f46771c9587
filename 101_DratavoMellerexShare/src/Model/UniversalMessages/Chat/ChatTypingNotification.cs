/*
 * Typing notice naming the sender, the room and the conversation GroupType.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatTypingNotification : MellerexMessage
    {
        public GroupType Type { get; set; }
        public Guid RoomId { get; set; }
        public Guid Src { get; set; }
    }
}
