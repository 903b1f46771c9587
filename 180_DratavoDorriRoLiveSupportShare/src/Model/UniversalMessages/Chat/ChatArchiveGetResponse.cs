namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.Collections.Generic;
using System;

/// <summary>
/// Room and ChatMessages may be absent, depending on the flags in the request.
/// </summary>
public class ChatArchiveGetResponse : MellerexMessage
{
    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }

    /// <summary>
    /// Chat archive Room
    /// </summary>
    public ChatArchiveRoom Room { get; set; }

    /// <summary>
    /// List of Chat Messages
    /// </summary>
    public IEnumerable<ChatMessage> ChatMessages { get; set; }
}
