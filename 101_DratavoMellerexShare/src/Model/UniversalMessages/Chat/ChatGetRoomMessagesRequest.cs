/*
 * Asks for a batch of messages for a target and GroupType, positioned by a message id; the batch
 * size and the fetch direction are both optional.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatGetRoomMessagesRequest : MellerexMessage
    {
        public Guid TargetId { get; set; }
        public GroupType GroupType { get; set; }
        public string MessageId { get; set; }
        public int? BatchSize { get; set; }
        public bool? IsFetchingPastMessages { get; set; }
    }
}
