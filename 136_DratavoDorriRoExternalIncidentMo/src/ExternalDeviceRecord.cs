using System.Net.NetworkInformation;

namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Represents a record of an external device.
/// </summary>
public sealed record ExternalDeviceRecord
{
    /// <summary>
    /// The ID of the device as per the external system.
    /// </summary>
    public required string ExternalDeviceId { get; init; }

    /// <summary>
    /// Get the name of the external device.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Get the name of the external device OS version.
    /// </summary>
    public required string OsVersion { get; init; }

    /// <summary>
    /// Get the serial number of the device.
    /// </summary>
    public required string SerialNumber { get; init; }

    /// <summary>
    /// Get the device group path.
    /// </summary>
    public required string DeviceGroupPath { get; init; }

    /// <summary>
    /// Gets the Mac Address of the device
    /// </summary>
    public required PhysicalAddress MacAddress { get; init; }
}
