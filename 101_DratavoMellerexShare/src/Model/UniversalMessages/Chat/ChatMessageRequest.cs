namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    /// <summary>
    /// The request to send a text message
    /// </summary>
    public class ChatMessageRequest : MellerexMessage
    {
        /// <summary>
        /// Chat message for the chat
        /// </summary>
        public ChatMessage ChatMessage { get; set; }
    }
}
