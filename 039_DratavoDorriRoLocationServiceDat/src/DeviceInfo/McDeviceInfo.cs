/*
 * A mutable record holding one device's identifiers, MAC string and OS id, with string properties
 * defaulting to empty instead of null.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

public record McDeviceInfo
{
    public int McConnectionId { get; set; }

    public int DeviceId { get; set; }

    public string Mac { get; set; } = string.Empty;

    public string McDeviceId { get; set; } = string.Empty;

    public int OsId { get; set; }

    public short LandanixId { get; set; }
}
