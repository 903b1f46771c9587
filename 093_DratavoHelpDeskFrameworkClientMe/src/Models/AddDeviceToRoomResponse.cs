using Dratavo.HelpDesk.Framework.Client.Mellerex.Exceptions;

namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

/// <summary>
/// Represents the response from adding a device to a Mellerex video call.
/// If an exception has occurred so that device cannot be added, <see cref="Success"/> will be false and a specific exception will be returned (see <see cref="ParticipantAlreadyInSessionException"/>).
/// If the device is added successfully, <see cref="ParticipantId"/> will be set to the ID of the new participant.
/// </summary>
public class AddDeviceToRoomResponse
{
    public bool Success { get; set; }
    public Guid? ParticipantId { get; set; }
    public bool? IsParticipantLimitReached { get; set; }
}
