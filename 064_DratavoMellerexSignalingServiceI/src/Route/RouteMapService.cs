/*
 * Keeps a map from signaling connections to participants and servers in a memory cache, backed by
 * a route data provider. The provider stores the routes and the cache answers most reads. Adds and
 * participant/connection reads first await a completion source, and only DeleteAllByServerId
 * completes it, so it must run once at startup before those calls can finish. The participant
 * service's type for a participant picks the layout. A device has one route under its own key. A
 * user has a cached list of routes that callers share. Every route is also cached under its
 * connection id. Removal and refresh do not wait on the completion source.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;

namespace Dratavo.Mellerex.SignalingService.Implementation.Route;

public class RouteMapService : IRouteMapService
{
    private readonly IRouteDataProvider _routeDataProvider;
    private readonly ILogger<RouteMapService> _logger;
    private readonly IMemoryCacheWrapper _memoryCache;
    private readonly IParticipantService _participantService;
    /// <summary>
    /// Used as the absolute expiry for every Set and for the connection and device cache factories.
    /// </summary>
    private readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(50);
    /// <summary>
    /// Until DeleteAllByServerId finishes, AddRouteMapAsync and both public Get methods stay
    /// blocked here.
    /// </summary>
    private readonly TaskCompletionSource<bool> _initialized;
    /// <summary>
    /// Keys are the prefix followed by the Guid's default string form, so one id maps to exactly
    /// one key per kind.
    /// </summary>
    private const string ConnectionIdKeyPrefix = "RouteMapCid."; // RouteMapCid.ABC
    private const string DeviceParticipantIdKeyPrefix = "RouteMapDPid."; // RouteMapDPid.ABC
    private const string UserParticipantIdKeyPrefix = "RouteMapUPid."; // RouteMapUPid.ABC

    public RouteMapService(IRouteDataProvider routeDataProvider, ILogger<RouteMapService> logger, IMemoryCacheWrapper memoryCache, IParticipantService participantService)
    {
        _routeDataProvider = routeDataProvider;
        _logger = logger;
        _memoryCache = memoryCache;
        _participantService = participantService;
        _initialized = new TaskCompletionSource<bool>();
    }

    public async Task AddRouteMapAsync(RouteMapModel data, bool updateDb, CancellationToken token)
    {
        // Blocks until DeleteAllByServerId has run, so no route is cached before this server's old
        // rows are cleared.
        await _initialized.Task;
        try
        {
            // ParticipantId must be set, or reading Value throws. An unknown participant gets no
            // database write and no cache entry.
            MellerexParticipant Participant = await GetParticipantAsync(data.ParticipantId!.Value);
            if (Participant == null)
                return;
            if (Participant.Type == ParticipantType.Device)
                await AddDeviceRouteMapAsync(data, updateDb, token);
            else
                await AddUserRouteMapAsync(data, updateDb, token);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inserting signaling route data.");
            throw;
        }
    }

    private async Task AddDeviceRouteMapAsync(RouteMapModel data, bool updateDb, CancellationToken token)
    {
        _logger.LogDebug("Adding device route pid = {Pid}, cid = {Cid}, sid = {Sid}; updateDB = {UpdateDB}", data.ParticipantId, data.ConnectionId, data.ServerId, updateDb);
        try
        {
            // The second argument is true here and false in the user path. Its meaning is defined
            // by the provider.
            if (updateDb)
                await _routeDataProvider.UpsertAsync(data, true, token);
            // The same model instance goes under both the connection key and the device key.
            await _memoryCache.Set(ConnectionIdKeyPrefix + data.ConnectionId, data, _cacheDuration);
            await _memoryCache.Set(DeviceParticipantIdKeyPrefix + data.ParticipantId, data, _cacheDuration);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inserting device signaling route data, pid = {Pid}, cid = {Cid}", data.ParticipantId, data.ConnectionId);
            throw;
        }
    }

    private async Task AddUserRouteMapAsync(RouteMapModel data, bool updateDb, CancellationToken token)
    {
        _logger.LogDebug("Adding user route map pid = {Pid}, cid = {Cid}, sid = {Sid}; updateDB = {UpdateDB}", data.ParticipantId, data.ConnectionId, data.ServerId, updateDb);
        try
        {
            if (updateDb)
                await _routeDataProvider.UpsertAsync(data, false, token);
            await _memoryCache.Set(ConnectionIdKeyPrefix + data.ConnectionId, data, _cacheDuration);
            string Key = UserParticipantIdKeyPrefix + data.ParticipantId;
            // Only an already cached list is updated. If none is cached, the next
            // GetUserRouteMapsAsync loads the full list, new row included, from the provider.
            var Routes = _memoryCache.Get<List<RouteMapModel>>(Key);
            // The list is shared with readers and with removal, so every change happens under a
            // lock on the list itself.
            if (Routes != null)
                lock (Routes)
                {
                    // A connection id is added only once, so repeated adds for one connection
                    // leave one entry.
                    if (!Routes.Any(item => item.ConnectionId == data.ConnectionId))
                        Routes.Add(data);
                }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inserting user signaling route data, pid = {Pid}, cid = {Cid}", data.ParticipantId, data.ConnectionId);
            throw;
        }
    }

    public async Task<RouteMapModel?> GetRouteMapByConnectionIdAsync(Guid connectionId, CancellationToken token)
    {
        await _initialized.Task;
        return await FetchRouteMapByConnectionIdAsync(connectionId, token);
    }

    private async Task<RouteMapModel?> FetchRouteMapByConnectionIdAsync(Guid connectionId, CancellationToken token)
    {
        string Key = ConnectionIdKeyPrefix + connectionId;
        // On a miss, the factory queries the provider and uses the first route returned for the
        // connection, or null if there is none.
        RouteMapModel? RouteMap = await _memoryCache.GetOrCreateAsync(Key, async entry =>
        {
            _logger.LogDebug("Getting route map from DB for participant cid = {Cid}", connectionId);
            try
            {
                entry.AbsoluteExpirationRelativeToNow = _cacheDuration;
                List<RouteMapModel> result = await _routeDataProvider.GetByCidAsync(connectionId, token);
                return result.FirstOrDefault();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error fetching signaling route data by cid = {Cid}", connectionId);
                throw;
            }
        });

        return RouteMap;
    }

    public async Task<IEnumerable<RouteMapModel>> GetRouteMapByParticipantIdAsync(Guid participantId, CancellationToken token)
    {
        await _initialized.Task;
        try
        {
            MellerexParticipant Participant = await GetParticipantAsync(participantId);
            _logger.LogDebug("GetRouteMapByParticipantIdAsync(): getting route for {User} of type {Type}", participantId, Participant?.Type);
            if (Participant == null)
                return Array.Empty<RouteMapModel>();
            // A device yields zero or one route. A user yields a snapshot copy of the cached list.
            return Participant.Type == ParticipantType.Device
                ? await GetDeviceRouteMapAsync(participantId, token)
                : await GetUserRouteMapsAsync(participantId, token);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting route data for pid = {Pid}", participantId);
            throw;
        }
    }

    private async Task<IEnumerable<RouteMapModel>?> GetDeviceRouteMapAsync(Guid participantId, CancellationToken token)
    {
        string Key = DeviceParticipantIdKeyPrefix + participantId;
        RouteMapModel? result = await _memoryCache.GetOrCreateAsync(Key, async entry =>
        {
            _logger.LogDebug("Getting route map from DB for device pid = {Pid}", participantId);
            try
            {
                entry.AbsoluteExpirationRelativeToNow = _cacheDuration;
                return await _routeDataProvider.GetDeviceByPidAsync(participantId, token);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error fetching signaling route data for device pid = {Pid}", participantId);
                throw;
            }
        });
        // Wraps the single device route, or returns an empty array when there is none.
        return result != null ? new[] { result } : Array.Empty<RouteMapModel>();
    }

    private async Task<List<RouteMapModel>> GetUserRouteMapsAsync(Guid participantId, CancellationToken token)
    {
        string Key = UserParticipantIdKeyPrefix + participantId;
        var result = await _memoryCache.GetOrCreateAsync(Key, async entry =>
        {
            _logger.LogDebug("Getting route map from DB for device pid = {Pid}", participantId);
            try
            {
                // The provider's list is cached as is, and later adds and removals edit this same
                // instance.
                return await _routeDataProvider.GetUserByPidAsync(participantId, token);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error fetching signaling route data for user pid = {Pid}", participantId);
                throw;
            }
        });
        // A null list passes straight back to the caller.
        if (result == null)
            return result;
        // Copying under the lock lets callers enumerate while AddUserRouteMapAsync or
        // RemoveRouteMapAsync change the cached list.
        lock (result)
            return new List<RouteMapModel>(result);
    }

    [Obsolete("This should not be used")]
    public async Task<IEnumerable<RouteMapModel>> GetAllRouteMapAsync(CancellationToken token)
    {
        _logger.LogCritical("Obsolete method called: GetAllRouteMapAsync()");
        try
        {
            // A model with every field null is passed as the filter. What it selects is up to the
            // provider.
            var Data = new RouteMapModel { ConnectionId = null, ParticipantId = null, ServerId = null };
            return await _routeDataProvider.GetDataAsync(Data, token);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error fetching signaling route data.");
            throw;
        }
    }

    public async Task RemoveRouteMapAsync(Guid connectionId, Guid? participantId, string serverId, bool updateDb, CancellationToken token)
    {
        try
        {
            // The row is deleted by the connection and server pair, then the connection key is
            // cleared whatever the participant type.
            if (updateDb)
                await _routeDataProvider.DeleteAsync(connectionId, serverId, token);
            _memoryCache.Remove(ConnectionIdKeyPrefix + connectionId);
            if (participantId.HasValue)
            {
                // A failed lookup (logged there) is handled as a user, so the removal and the
                // caller's RouteRemovedEvent still go on.
                MellerexParticipant Participant = null;
                try
                {
                    Participant = await GetParticipantAsync(participantId.Value);
                }
                catch (Exception)
                {
                }
                // A device's single key is dropped outright. For a user, only the matching
                // connection leaves the shared list, and the list stays cached.
                if (Participant?.Type == ParticipantType.Device)
                    _memoryCache.Remove(DeviceParticipantIdKeyPrefix + participantId);
                else
                {
                    string Key = UserParticipantIdKeyPrefix + participantId;
                    var Routed = _memoryCache.Get<List<RouteMapModel>>(Key);
                    if (Routed != null)
                        lock (Routed)
                            Routed.RemoveAll(item => item.ConnectionId == connectionId);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error removing signaling route data cid = {Cid}", connectionId);
            throw;
        }
    }

    public async Task<RouteMapModel?> RefreshRouteMapCache(Guid connectionId)
    {
        try
        {
            string Key = ConnectionIdKeyPrefix + connectionId;
            // Removing the key first makes the fetch miss the cache and reload from the provider,
            // so the entry reflects the current database row.
            _memoryCache.Remove(Key);
            // Uses CancellationToken.None, so the reload cannot be cancelled by the caller.
            return await FetchRouteMapByConnectionIdAsync(connectionId, CancellationToken.None);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error refreshing signaling route data.");
            throw;
        }
    }

    public async Task DeleteAllByServerId(string serverId)
    {
        try
        {
            _logger.LogDebug("Deleting signaling route map data");
            // Starting at 1 makes the loop run at least once. It repeats until a batch deletes
            // nothing, e.g. batches of 500, 500, 120 and 0 take four calls.
            int DeletedCount = 1;
            while (DeletedCount > 0)
                DeletedCount = await _routeDataProvider.BatchDeleteByServerIdAsync(serverId, CancellationToken.None);
            _logger.LogDebug("Successfully deleted signaling route map data");
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so startup continues and the finally block still
            // releases waiting callers.
            _logger.LogError(ex, "Error deleting signaling route data for the server.");
        }
        finally
        {
            // Runs on success and failure alike. A second call would throw
            // InvalidOperationException, because a TaskCompletionSource can complete only once.
            _initialized.SetResult(true);
        }
    }

    private async Task<MellerexParticipant> GetParticipantAsync(Guid participantId)
    {
        try
        {
            // Asks for a single id and takes the first match. An empty or null result gives null,
            // which callers treat as an unknown participant.
            var Result = await _participantService.GetByIds(new List<Guid> { participantId });
            return Result?.FirstOrDefault();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting user by ID");
            throw;
        }
    }
}
