/*
 * Carries the ID of the device to add to a room.
 */
namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

public class AddDeviceToRoomRequest
{
    public string DeviceId { get; set; } = default!;
}
