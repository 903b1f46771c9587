namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

/// <summary>
/// Carries the message with its MessageStatuses updated.
/// </summary>
public class ChatMessageAckEvent : MellerexMessage
{
    /// <summary>
    /// Chat Message Object with updated values
    /// </summary>
    public ChatMessage ChatMessage { get; set; }
}
