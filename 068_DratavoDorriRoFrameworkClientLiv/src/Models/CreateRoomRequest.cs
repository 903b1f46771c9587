/*
 * Request carrying the name for a new room and its device.
 */
namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

public class CreateRoomRequest
{
    public string? RoomName { get; set; }

    public string? DeviceId { get; set; }
}
