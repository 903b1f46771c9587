/*
 * Defines what each lookup strategy provides: a cache key, a test of whether a partial device
 * record carries its identifier, and a database fetch, plus a base class whose defaults match
 * nothing and find nothing.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

internal interface IDeviceDetailsCacheStrategy
{
    string GetCacheKey(McDeviceInfo deviceInfo);
    bool IsApplicable(McDeviceInfo deviceInfo);
    Task<McDeviceInfo> GetFullDetails(McDeviceInfo deviceInfo, CancellationToken cancellationToken);
}

internal class BaseDeviceDetailsStrategy : IDeviceDetailsCacheStrategy
{
    protected IXSightCookRepository Repository { get; private set; }

    protected BaseDeviceDetailsStrategy(IXSightCookRepository repository)
    {
        Repository = repository;
    }

    /// <summary>
    /// An empty key makes DeviceDetailsCache.CacheDevice skip this strategy when storing a device.
    /// </summary>
    public virtual string GetCacheKey(McDeviceInfo deviceInfo)
    {
        return string.Empty;
    }

    public virtual bool IsApplicable(McDeviceInfo deviceInfo)
    {
        return false;
    }

    /// <summary>
    /// A repository result with DeviceId 0 counts as not found, so DeviceDetailsCache caches the
    /// partial instead of that row.
    /// </summary>
    public async Task<McDeviceInfo> GetFullDetails(McDeviceInfo deviceInfo, CancellationToken cancellationToken)
    {
        var dbValue = await GetFullDetailsInternal(deviceInfo, cancellationToken);
        if (dbValue is null || dbValue.DeviceId == 0)
        {
            return null;
        }

        return dbValue;
    }

    protected virtual Task<McDeviceInfo> GetFullDetailsInternal(McDeviceInfo deviceInfo, CancellationToken cancellationToken)
    {
        return Task.FromResult<McDeviceInfo>(null);
    }
}
