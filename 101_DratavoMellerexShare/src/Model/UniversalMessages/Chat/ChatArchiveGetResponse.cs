/*
 * Archive lookup result for one room: its id, its details as a ChatArchiveRoom, and its chat
 * messages.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatArchiveGetResponse : MellerexMessage
    {
        public Guid RoomId { get; set; }
        public ChatArchiveRoom Room { get; set; }
        public IEnumerable<ChatMessage> ChatMessages { get; set; }
    }
}
