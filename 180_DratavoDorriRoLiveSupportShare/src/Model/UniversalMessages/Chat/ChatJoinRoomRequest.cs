namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

/// <summary>
/// Chat Join Room Request
/// </summary>
public class ChatJoinRoomRequest : MellerexMessage
{
    /// <summary>
    /// RoomId
    /// </summary>
    public Guid RoomId { get; set; }
}
