namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents statistical information about device counts in the system.
/// </summary>
public record DeviceStatistics
{
    /// <summary>
    /// Gets or sets the total number of managed devices.
    /// </summary>
    public int ManagedDevices { get; set; }

    /// <summary>
    /// Gets or sets the number of currently connected devices.
    /// </summary>
    public int ConnectedDevices { get; set; }

    /// <summary>
    /// Gets or sets the total number of devices.
    /// </summary>
    public int TotalDevices { get; set; }

    /// <summary>
    /// Gets or sets the ModifiedDate.
    /// </summary>
    public DateTime ModifiedDate { get; set; }
}
