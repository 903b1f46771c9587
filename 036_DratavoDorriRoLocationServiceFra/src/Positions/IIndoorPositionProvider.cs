/*
 * Reads indoor positions and MobiControl device info by MobiControl device id, either singly or in
 * bulk.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

public interface IIndoorPositionProvider
{
    Task<IReadOnlyList<IndoorPosition>> GetDevicePositions(IReadOnlyList<string> mcDeviceIds);
    /// <summary>
    /// Takes the same id list as GetDevicePositions, plus the requesting client's id, and returns
    /// positions of the same type.
    /// </summary>
    Task<IReadOnlyList<IndoorPosition>> UpdateDeviceCache(IReadOnlyList<string> mcDeviceIds, LocationServiceClientId clientId);
    Task<McDeviceInfo> GetMcDeviceInfoByMcDeviceId(string mcDeviceId);
    Task<List<McDeviceInfo>> GetBulkMcDeviceInfo(IEnumerable<string> mcDeviceIds);
    Task<ICollection<McDeviceInfo>> CacheAllMcDeviceInfo();
}
