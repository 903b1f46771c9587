/*
 * Immutable record of a device's latest reported position: the coordinates and time, an optional
 * location, the provider type and device identifiers. McDeviceId has to be set when the record is
 * created.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

public sealed record LastKnownPosition
{
    public DateTime TimeStamp { get; init; }
    public double Latitude { get; init; }
    public double Longitude { get; init; }
    public Guid? LocationId { get; init; }
    public DataProviderType DataProviderType { get; init; }
    public int DeviceId { get; init; }
    public required string McDeviceId { get; init; }
    public int McInstanceId { get; init; }
}
