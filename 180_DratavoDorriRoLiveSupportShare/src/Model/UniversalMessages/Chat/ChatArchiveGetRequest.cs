namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

/// <summary>
/// The two flags choose which parts the response fills in.
/// </summary>
public class ChatArchiveGetRequest : MellerexMessage
{
    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }

    /// <summary>
    /// Room details
    /// </summary>
    public bool GetRoomDetails { get; set; }

    /// <summary>
    /// Chat messages
    /// </summary>
    public bool GetChatMessages { get; set; }
}
