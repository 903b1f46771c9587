/*
 * Answers position and device-detail queries for MC device ids by combining a device details cache
 * with a position cache. UpdateDeviceCache is the main path: it resolves each id to its details,
 * uses the MAC address from those details to look up the last known visible position, and turns
 * that position into an IndoorPosition or null. GetDevicePositions goes through it with a client
 * id built from Guid.Empty and default values, and the remaining methods pass straight to the
 * details cache.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.FindDevice;

internal class IndoorPositionProvider : IIndoorPositionProvider
{
    private readonly IDevicePositionCache _positionCache;

    private readonly IDeviceDetailsCache _detailsCache;

    private readonly ILogger<IndoorPositionProvider> _logger;

    public IndoorPositionProvider(
        IDevicePositionCache positionCache,
        IDeviceDetailsCache detailsCache,
        ILogger<IndoorPositionProvider> logger)
    {
        _positionCache = positionCache;
        _detailsCache = detailsCache;
        _logger = logger;
    }

    public Task<IReadOnlyList<IndoorPosition?>?> GetDevicePositions(IReadOnlyList<string> mcDeviceIds)
        => UpdateDeviceCache(mcDeviceIds, new Framework.Contracts.Comm.LocationServiceClientId(Guid.Empty, default, null));

    /// <summary>
    /// Returns one entry per input id, in input order. An entry is null when the id has no details,
    /// no cached position or no geo coordinate, so callers can match results to ids by index.
    /// </summary>
    public async Task<IReadOnlyList<IndoorPosition?>?> UpdateDeviceCache(
        IReadOnlyList<string> mcDeviceIds, Framework.Contracts.Comm.LocationServiceClientId clientId)
    {
        ArgumentNullException.ThrowIfNull(mcDeviceIds);

        var result = new List<IndoorPosition?>(mcDeviceIds.Count);
        foreach (var mcDeviceId in mcDeviceIds)
        {
            var deviceInfo = await _detailsCache.GetMcDeviceInfoByMcDeviceId(mcDeviceId, CancellationToken.None, true);
            if (deviceInfo is null)
            {
                result.Add(null);
                continue;
            }

            // Only a client with an XTS hosting server type that also carries a server id gets
            // LandanixId overwritten on the returned details object, and this happens before the
            // position lookup.
            if (clientId?.HostingServerType == Framework.Contracts.Comm.ServerType.XTS
                && clientId.HostingServerId.HasValue)
            {
                _logger.LogTrace("Will update cached device detail {@DeviceDetails} with LANDANIX Id {LandanixId}", deviceInfo, clientId.HostingServerId);
                deviceInfo.LandanixId = (short)clientId.HostingServerId.Value;
            }

            // Positions are keyed by MAC address, which is why the details lookup has to come
            // first.
            var device = _positionCache.GetLastKnownVisiblePosition(deviceInfo.Mac);
            _logger.LogTrace("Cached indoor position: {@Position}", device);
            var gps = device?.Position.GeoCoordinate;
            // A null McDeviceId on the cached position is reported as an empty string rather than
            // null.
            result.Add(device is not null && gps is not null
                ? new IndoorPosition(
                    device.Position.TimedPosition.DateTime,
                    gps.Latitude,
                    gps.Longitude,
                    device.DeviceId,
                    device.McConnectionId,
                    device.McDeviceId ?? string.Empty,
                    device.InternalFloorId,
                    device.DataProviderType)
                : null);
        }

        return result;
    }

    public Task<Framework.Contracts.DeviceInfo.McDeviceInfo?> GetMcDeviceInfoByMcDeviceId(string mcDeviceId)
        => _detailsCache.GetMcDeviceInfoByMcDeviceId(mcDeviceId, CancellationToken.None, true);

    public async Task<List<Framework.Contracts.DeviceInfo.McDeviceInfo>?> GetBulkMcDeviceInfo(IEnumerable<string> mcDeviceIds)
    {
        // Starts every lookup at once and awaits them together. Task.WhenAll keeps the input
        // order, and a null lookup result stays in the list as a null entry.
        var result = await Task.WhenAll(mcDeviceIds.Select(d => _detailsCache.GetMcDeviceInfoByMcDeviceId(d, CancellationToken.None, false)));
        return result.ToList();
    }

    /// <summary>
    /// Cache all MC devices.
    /// </summary>
    public Task<ICollection<Framework.Contracts.DeviceInfo.McDeviceInfo>?> CacheAllMcDeviceInfo()
        => _detailsCache.CacheAllDevices(CancellationToken.None);
}
