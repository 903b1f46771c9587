/*
 * Returns the requested chat messages as a sequence of ChatMessage items.
 */
using System.Collections.Generic;

using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatGetRoomMessagesResponse : MellerexMessage
    {
        public IEnumerable<ChatMessage> ChatMessages { get; set; }
    }
}
