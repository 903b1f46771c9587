using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// Decides whether a device's details must be fetched from the source and how its cache key is
/// built.
/// </summary>
internal interface IDeviceDetailsCacheStrategy
{
    /// <summary>
    /// Check if strategy needs device details from source mc2
    /// </summary>
    /// <param name="deviceInfo">target device</param>
    /// <returns>Returns true if device info already has all fields populated</returns>
    bool IsApplicable(McDeviceInfo deviceInfo);

    /// <summary>
    /// Get cache key from device info
    /// </summary>
    /// <param name="deviceInfo">target device</param>
    /// <returns>string that is used by components in concept of "key"</returns>
    string GetCacheKey(McDeviceInfo deviceInfo);

    /// <summary>
    /// Obtain full device info
    /// </summary>
    /// <param name="deviceInfo">target device</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Task with device info</returns>
    Task<McDeviceInfo> GetFullDetails(McDeviceInfo deviceInfo, CancellationToken cancellationToken);
}
