/*
 * Message asking for a chat room to close, identified only by its RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

public class ChatCloseRoomRequest : MellerexMessage
{
    /// <summary>
    /// RoomId
    /// </summary>
    public Guid RoomId { get; set; }
}
