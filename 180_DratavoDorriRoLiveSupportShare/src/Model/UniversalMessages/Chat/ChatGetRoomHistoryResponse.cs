namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.Collections.Generic;

/// <summary>
/// Room history entries, one per room.
/// </summary>
public class ChatGetRoomHistoryResponse : MellerexMessage
{
    /// <summary>
    /// List of chat rooms
    /// </summary>
    public IEnumerable<ChatRoomHistory> RoomHistory { get; set; }
}
