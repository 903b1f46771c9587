namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Unlike ChatInviteRequest, this type gives Constraints no default, so it may be null.
/// </summary>
public class ChatCreateRoomRequest : MellerexMessage
{
    /// <summary>
    /// How the room can be used
    /// </summary>
    public RoomConstraints Constraints { get; set; }
}
