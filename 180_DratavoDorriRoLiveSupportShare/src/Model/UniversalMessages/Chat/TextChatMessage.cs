/*
 * A chat message whose text content may be at most 4000 characters long.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class TextChatMessage : ChatMessage
{
    [MaxLength(4000)]
    public string Content { get; set; }
}
