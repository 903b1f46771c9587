namespace Ida.Server.Common.Models;

/// <summary>
/// Represents the home location of a device.
/// </summary>
/// <param name="HasHomeLocation">Indicates whether the device has a home location. Use when device has no Location.</param>
/// <param name="BuildingName">The name of the building.</param>
/// <param name="FloorName">The name of the floor.</param>
#nullable enable
internal readonly record struct DeviceHomeLocation(bool HasHomeLocation, string? BuildingName, string? FloorName);
#nullable restore
