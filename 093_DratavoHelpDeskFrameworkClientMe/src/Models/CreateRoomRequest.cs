/*
 * Carries a new room's name and the device ID to place in it.
 */
namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

public class CreateRoomRequest
{
    public string RoomName { get; set; } = default!;
    public string DeviceId { get; set; } = default!;
}
