/*
 * Request to send a chat message; unlike the event, it accepts only a TextChatMessage.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.ComponentModel.DataAnnotations;

public class ChatMessageRequest : MellerexMessage
{
    /// <summary>
    /// Chat Message Object
    /// </summary>
    public TextChatMessage ChatMessage { get; set; }
}
