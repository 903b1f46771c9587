/*
 * Returns a sequence of ChatRoomHistory entries, each summarizing one room.
 */
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatGetRoomHistoryResponse : MellerexMessage
    {
        public IEnumerable<ChatRoomHistory> RoomHistory { get; set; }
    }
}
