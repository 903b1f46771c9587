namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

/// <summary>
/// Reply to a room creation request.
/// </summary>
public class CreateRoomResponse
{
    /// <summary>
    /// The unique identifier of the room created.
    /// </summary>
    public Guid RoomId { get; set; }

    /// <summary>
    /// The unique identifier of the device participant created.
    /// </summary>
    public string? DeviceParticipantId { get; set; }
}
