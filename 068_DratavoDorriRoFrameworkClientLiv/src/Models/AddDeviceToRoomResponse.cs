namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

/// <summary>
/// Result of adding a device to a room; the nullable members stay null when the service did not
/// report them.
/// </summary>
public class AddDeviceToRoomResponse
{
    /// <summary>
    /// Indicates whether the device participant was successfully added to the room.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// The unique identifier of the newly created participant in Mellerex, if the operation succeeded.
    /// </summary>
    public Guid? ParticipantId { get; set; }

    /// <summary>
    /// Captures if Mellerex responded back with a message that the room is already full.
    /// </summary>
    public bool? IsParticipantLimitReached { get; set; }
}
