/*
 * One delivery state, kept as the values of ChatMessage.MessageStatuses: whether and when the
 * message was received and read.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatMessageStatus
    {
        public bool Received { get; set; }
        public long ReceivedTime { get; set; }

        public bool Read { get; set; }
        public long ReadTime { get; set; }
    }
}
