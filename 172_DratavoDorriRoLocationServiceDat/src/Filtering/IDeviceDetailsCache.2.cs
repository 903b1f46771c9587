using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// Lookups by mac address, by device id plus connection id, or by global device id. A null result
/// means no device info was found for that key.
/// </summary>
public interface IDeviceDetailsCache
{
    /// <summary>
    /// Return device info for a given mac address
    /// </summary>
    /// <param name="mac">Device mac address</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Task with device info</returns>
    Task<McDeviceInfo?> GetMcDeviceInfoByMacAddress(string mac, CancellationToken cancellationToken);

    /// <summary>
    /// Return device info for a given device id and mc2 connection id
    /// </summary>
    /// <param name="deviceId">Device id as a key in Mc2 devices dataset</param>
    /// <param name="mcConnectionId">Mc2 connection id</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Task with device info</returns>
    Task<McDeviceInfo?> GetMcDeviceInfoByDeviceId(int deviceId, int mcConnectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Return device info for a given mc2 global device id
    /// </summary>
    /// <param name="mcDeviceId">This id is unique across all mc2</param>
    /// <param name="cancellationToken"></param>
    /// <param name="refreshIfMissed">Flag to trigger update if info not found</param>
    /// <returns>Task with device info</returns>
    Task<McDeviceInfo?> GetMcDeviceInfoByMcDeviceId(string mcDeviceId, CancellationToken cancellationToken, bool refreshIfMissed = true);

    /// <summary>
    /// Forcedly re-read Mc2 devices and update the cache
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>Task</returns>
    Task<ICollection<McDeviceInfo>> CacheAllDevices(CancellationToken cancellationToken);
}
