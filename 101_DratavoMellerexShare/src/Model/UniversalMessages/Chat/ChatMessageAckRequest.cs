/*
 * Acknowledges several messages by their string ids at once, with one shared MessageAckStatus.
 */
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatMessageAckRequest : MellerexMessage
    {
        public IEnumerable<string> MessageIds { get; set; }
        public MessageAckStatus MessageAckStatus { get; set; }
    }
}
