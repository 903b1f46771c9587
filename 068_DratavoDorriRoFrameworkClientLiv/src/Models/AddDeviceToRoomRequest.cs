/*
 * Request body naming the device to add to an existing room.
 */
namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

public class AddDeviceToRoomRequest
{
    public string? DeviceId { get; set; }
}
