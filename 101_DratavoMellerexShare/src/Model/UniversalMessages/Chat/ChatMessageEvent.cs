namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    /// <summary>
    /// The event to send messages to participants
    /// </summary>
    public class ChatMessageEvent : ChatMessageRequest { }
}
