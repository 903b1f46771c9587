namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Represents request to search nearby devices.
/// </summary>
public record SearchNearbyDevicesRequest(
    double Latitude,
    double Longitude,
    float Radius,
    DateTime NotOlderThan,
    int Limit,
    ICollection<string> ExcludeDeviceIds,
    ICollection<string> IncludeDeviceIds);
