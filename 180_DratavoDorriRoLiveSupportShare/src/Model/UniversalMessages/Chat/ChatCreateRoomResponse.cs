namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

/// <summary>
/// Id of the room just created.
/// </summary>
public class ChatCreateRoomResponse : MellerexMessage
{
    /// <summary>
    /// RoomId of the new room
    /// </summary>
    public Guid RoomId { get; set; }
}
