namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System;

/// <summary>
/// Room owner change request
/// </summary>
public class RoomOwnerUpdateRequest : RoomMessage
{
    /// <summary>
    /// Designated Owner userId
    /// </summary>
    public Guid UserId { get; set; }
}
