/*
 * Extends the offline position record with a required numeric device id, plus an optional floor id
 * and data provider type.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

public record MergedDevicePositionData : OfflineDevicePositionData, IEquatable<MergedDevicePositionData>
{
    public required int            DeviceId           { get; set; }
    public Guid?                   FloorId            { get; init; }
    public DataProviderType? DataProviderType { get; init; }
}
