using Microsoft.Extensions.Configuration;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// An in-memory cache for managed device information.
/// </summary>
public interface IDeviceDetailsCache
{
    /// <summary>
    /// Reads an MC device from cache by MAC address.
    /// </summary>
    /// <param name="mac">The Device mac address.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Device details.</returns>
    Task<McDeviceInfo> GetMcDeviceInfoByMacAddress(string mac, CancellationToken cancellationToken);

    /// <summary>
    /// Reads an MC device from cache by DeviceId.
    /// </summary>
    /// <param name="deviceId">The Device id.</param>
    /// <param name="mcConnectionId">The Device MC connection id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Device details.</returns>
    Task<McDeviceInfo> GetMcDeviceInfoByDeviceId(int deviceId, int mcConnectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Reads an MC device from cache by McDeviceId.
    /// </summary>
    /// <param name="mcDeviceId">The Device MCDeviceId.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="refreshIfMissed">If true, check DB for the device on cache miss.</param>
    /// <returns>Device details.</returns>
    Task<McDeviceInfo> GetMcDeviceInfoByMcDeviceId(string mcDeviceId, CancellationToken cancellationToken, bool refreshIfMissed = true);

    /// <summary>
    /// Preloads the cache with all DorriRo devices.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>All Dorriro devices in the DB.</returns>
    Task<ICollection<McDeviceInfo>> CacheAllDevices(CancellationToken cancellationToken);
}
