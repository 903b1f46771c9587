/*
 * Looks up devices by their MC device id string, which serves unchanged as the cache key.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

internal class DeviceDetailsMcDeviceIdCacheStrategy : BaseDeviceDetailsStrategy
{
    public DeviceDetailsMcDeviceIdCacheStrategy(IXSightCookRepository repository)
        : base(repository)
    {
    }

    public override string GetCacheKey(McDeviceInfo deviceInfo)
    {
        // May be null or blank when the device has no MC device id; CacheDevice drops such keys,
        // and IsApplicable keeps lookups from using them.
        return deviceInfo.McDeviceId;
    }

    public override bool IsApplicable(McDeviceInfo deviceInfo)
    {
        return !string.IsNullOrWhiteSpace(deviceInfo.McDeviceId);
    }

    protected override Task<McDeviceInfo> GetFullDetailsInternal(
        McDeviceInfo deviceInfo,
        CancellationToken cancellationToken)
    {
        return Repository.GetMcDeviceById(deviceInfo.McDeviceId, cancellationToken);
    }
}
