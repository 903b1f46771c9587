/*
 * Base class for device-details cache strategies that holds the repository for subclasses.
 * GetFullDetails calls IsApplicable first and only then the subclass's GetFullDetailsInternal
 * lookup. Subclasses define the cache key and the applicability test.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

internal abstract class BaseDeviceDetailsStrategy : IDeviceDetailsCacheStrategy
{
    protected readonly IXSightCookRepository Repository;

    protected BaseDeviceDetailsStrategy(IXSightCookRepository repository)
    {
        Repository = repository;
    }

    public abstract string? GetCacheKey(McDeviceInfo? deviceInfo);

    public abstract bool IsApplicable(McDeviceInfo? deviceInfo);

    /// <summary>
    /// For a device the strategy does not apply to, including null when IsApplicable rejects it,
    /// this returns an already completed task holding null.
    /// </summary>
    public Task<McDeviceInfo?> GetFullDetails(McDeviceInfo? deviceInfo, CancellationToken cancellationToken)
    {
        return IsApplicable(deviceInfo)
            ? GetFullDetailsInternal(deviceInfo, cancellationToken)
            : Task.FromResult<McDeviceInfo?>(null);
    }

    protected abstract Task<McDeviceInfo?> GetFullDetailsInternal(
        McDeviceInfo? deviceInfo,
        CancellationToken cancellationToken);
}
