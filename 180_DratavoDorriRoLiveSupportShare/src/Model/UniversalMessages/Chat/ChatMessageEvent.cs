/*
 * Event carrying one ChatMessage of any subtype, told apart in JSON by payloadType.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.ComponentModel.DataAnnotations;

public class ChatMessageEvent : MellerexMessage
{
    /// <summary>
    /// Chat Message Object
    /// </summary>
    public ChatMessage ChatMessage { get; set; }
}
