/*
 * Position record for one device: a required string id, a name defaulting to empty, and settable
 * nullable coordinates and timestamp.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

public record OfflineDevicePositionData
{
    public required string McDeviceId { get; init; }
    public string         DeviceName  { get; init; } = string.Empty;
    public double?        Longitude   { get; set; }
    public double?        Latitude    { get; set; }
    public DateTime?      TimeStamp   { get; set; }
}
