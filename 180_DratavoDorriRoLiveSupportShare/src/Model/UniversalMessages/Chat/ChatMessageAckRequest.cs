namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.Collections.Generic;

/// <summary>
/// MessageIds are strings here, while ChatMessage.MessageId is a Guid.
/// </summary>
public class ChatMessageAckRequest : MellerexMessage
{
    /// <summary>
    /// List of Message Ids
    /// </summary>
    public IEnumerable<string> MessageIds { get; set; }

    /// <summary>
    /// Message Acknowledgement status
    /// </summary>
    public MessageAckStatus MessageAckStatus { get; set; }
}
