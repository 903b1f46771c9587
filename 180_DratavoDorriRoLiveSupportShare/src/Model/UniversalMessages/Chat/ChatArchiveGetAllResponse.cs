namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.Collections.Generic;

/// <summary>
/// Response model for getting all chat archive rooms
/// </summary>
public class ChatArchiveGetAllResponse : MellerexMessage
{
    /// <summary>
    /// List of chat archive rooms
    /// </summary>
    public IEnumerable<ChatArchiveRoom> Sessions { get; set; }
}
