namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

/// <summary>
/// Represents raw data for a managed device such as an Android device.
/// </summary>
public record RawManagedDeviceData : RawDeviceData
{
    /// <summary>
    /// Managed devices are identified by device id together with instance id.
    /// </summary>
    public int DeviceId { get; set; }

    public int McInstanceId { get; set; }
}
