/*
 * Looks up devices by the pair of numeric device id and MC connection id.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

internal class DeviceDetailsDeviceIdCacheStrategy : BaseDeviceDetailsStrategy
{
    public DeviceDetailsDeviceIdCacheStrategy(IXSightCookRepository repository)
        : base(repository)
    {
    }
    public override string GetCacheKey(McDeviceInfo deviceInfo)
    {
        // The key joins both ids with a bar, so DeviceId 42 and McConnectionId 7 give "42|7"; the
        // empty key for a non-positive DeviceId makes CacheDevice skip it.
        return IsApplicable(deviceInfo)
            ? $"{deviceInfo.DeviceId}|{deviceInfo.McConnectionId}"
            : string.Empty;
    }

    public override bool IsApplicable(McDeviceInfo deviceInfo)
    {
        // Only DeviceId is tested; a McConnectionId of 0 still qualifies.
        return deviceInfo.DeviceId > 0;
    }

    protected override Task<McDeviceInfo> GetFullDetailsInternal(
        McDeviceInfo deviceInfo,
        CancellationToken cancellationToken)
    {
        return Repository.GetMcDeviceByDeviceId(deviceInfo.DeviceId, deviceInfo.McConnectionId, cancellationToken);
    }
}
