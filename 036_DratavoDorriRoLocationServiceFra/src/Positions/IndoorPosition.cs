using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

/// <summary>
/// Represents an Indoor position including location, timestamp, and device identification.
/// </summary>
/// <param name="Timestamp">The timestamp of when the position was recorded.</param>
/// <param name="Latitude">The latitude coordinate of the position.</param>
/// <param name="Longitude">The longitude coordinate of the position.</param>
/// <param name="DeviceId">The unique identifier for the device.</param>
/// <param name="McInstanceId">The identifier of the instance the device belongs to.</param>
/// <param name="McDeviceId">The identifier for the device.</param>
/// <param name="LocationId">The identifier of the location.</param>
/// <param name="DataProviderType">The type of data provider that supplied this position.</param>
public record IndoorPosition(
    DateTime Timestamp,
    double Latitude,
    double Longitude,
    int DeviceId,
    int McInstanceId,
    string McDeviceId,
    Guid LocationId,
    DataProviderType DataProviderType)
{
    /// <summary>
    /// Truncates toward zero to seven decimal places, replacing the positional value, so
    /// 12.345678919 becomes 12.3456789 and -1.23456789 becomes -1.2345678.
    /// </summary>
    public new double Latitude { get; set; } = Math.Truncate(Latitude * 10000000) / 10000000;

    /// <summary>
    /// Same seven-decimal truncation as latitude; the setter stores later assigned values
    /// untruncated.
    /// </summary>
    public new double Longitude { get; set; } = Math.Truncate(Longitude * 10000000) / 10000000;
}
