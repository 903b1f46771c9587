namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

/// <summary>
/// Represents raw data for an unmanaged device such as an iOS device.
/// </summary>
public record RawUnmanagedDeviceData : RawDeviceData
{
    /// <summary>
    /// Unmanaged devices are identified by MAC address; it defaults to null and must be set before
    /// use.
    /// </summary>
    public string MacAddress { get; set; } = null!;
}
