namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    /// <summary>
    /// The event to send the latest message status update to participants
    /// </summary>
    public class ChatMessageAckEvent : MellerexMessage
    {
        /// <summary>
        /// Chat message with the latest status
        /// </summary>
        public ChatMessage ChatMessage { get; set; }
    }
}
