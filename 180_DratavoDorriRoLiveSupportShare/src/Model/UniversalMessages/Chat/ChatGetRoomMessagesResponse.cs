/*
 * Response returning chat messages as polymorphic ChatMessage items; the list stays null until a
 * sender assigns it.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.Collections.Generic;

public class ChatGetRoomMessagesResponse : MellerexMessage
{
    /// <summary>
    /// Chat Messages
    /// </summary>
    public IEnumerable<ChatMessage> ChatMessages { get; set; } = null!;
}
