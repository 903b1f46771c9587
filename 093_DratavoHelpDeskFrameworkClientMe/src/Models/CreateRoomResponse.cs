/*
 * Returns the created room's GUID and the device participant's ID as a string.
 */
namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

public class CreateRoomResponse
{
    public Guid RoomId { get; set; }
    public string DeviceParticipantId { get; set; } = default!;
}
