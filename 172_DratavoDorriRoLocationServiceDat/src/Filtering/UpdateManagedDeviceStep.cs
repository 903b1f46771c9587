using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// Fetches Managed Device details in the cache or from location data provider.
/// </summary>
internal class UpdateManagedDeviceStep : IPipelineStep<DeviceFilteringContext>
{
    private readonly IDeviceDetailsCache _deviceDetailsCache;

    public UpdateManagedDeviceStep(IDeviceDetailsCache deviceDetailsCache)
    {
        _deviceDetailsCache = deviceDetailsCache;
    }

    /// <summary>
    /// Fetches Managed Device details in the cache or from location data provider.
    /// </summary>
    /// <param name="context">Encapsulates information needed for Device Filtering pipeline.</param>
    /// <param name="cancellationToken">Cancellation token for the device filtering task.</param>
    /// <returns>Awaitable task.</returns>
    public async Task<bool> Process(DeviceFilteringContext context, CancellationToken cancellationToken)
    {
        // Lookup is by MAC only; with an invalid MAC no strategy applies and the cache throws.
        McDeviceInfo mcDeviceInfo = await _deviceDetailsCache.GetMcDeviceInfoByMacAddress(
            context.Device.MacAddress,
            cancellationToken);

        // DeviceId 0 means a cached or returned partial, i.e. not a managed device; the event
        // continues with its own fields unchanged.
        if (mcDeviceInfo.DeviceId == 0)
        {
            return true;
        }

        // Copies the managed identity onto the device so later steps, such as the OS check, can
        // use it.
        context.Device.OsId = mcDeviceInfo.OsId;
        context.Device.McDeviceId = mcDeviceInfo.McDeviceId;
        context.Device.DeviceId = mcDeviceInfo.DeviceId;
        context.Device.McConnectionId = mcDeviceInfo.McConnectionId;

        return true;
    }
}
