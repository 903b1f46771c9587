/*
 * Keeps signaling routes that link participants and connections to servers, with a memory cache in
 * front of a route data provider. Adds and participant lookups first ask the participant service
 * for the participant's type: a device keeps a single route under a device key, while any other
 * participant keeps a shared list under a user key. Each connection also gets its own key.
 * AddRouteMapAsync and both public Get methods wait on a task that only DeleteAllByServerId
 * completes, so that method must run first or those calls never finish. Removal, refresh and the
 * obsolete full read don't wait on it.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Logging;

    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
    using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
    using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

    /// <summary>
    /// Manages the mapping of route data between participants and their connections.
    /// </summary>
    public class RouteMapService : IRouteMapService
    {
        private readonly IRouteDataProvider routeDataProvider;
        private readonly ILogger<RouteMapService> logger;
        private readonly IMemoryCacheWrapper memoryCache;
        /// <summary>
        /// Each entry written or created here expires a fixed 50 minutes after being set, however
        /// often it is read.
        /// </summary>
        private readonly TimeSpan cacheExpiration = TimeSpan.FromMinutes(50);
        private readonly IParticipantService participantService;
        /// <summary>
        /// Completed once, in the finally block of DeleteAllByServerId. SetResult throws if the
        /// task is already complete, so that method can only finish once per instance.
        /// </summary>
        private readonly TaskCompletionSource<bool> initializationCompleted;
        /// <summary>
        /// A connection key holds one RouteMapModel, a device key holds one RouteMapModel, and a
        /// user key holds a List&lt;RouteMapModel&gt;. Reads use GetValue with a fixed type, so
        /// each prefix must keep its own value type.
        /// </summary>
        private const string ConnectionIdKeyPrefix = "RouteMapCid.";
        private const string DevicePidKeyPrefix = "RouteMapDPid.";
        private const string UserPidKeyPrefix = "RouteMapUPid.";

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteMapService"/> class.
        /// </summary>
        public RouteMapService(
            IRouteDataProvider routeDataProvider,
            ILogger<RouteMapService> logger,
            IMemoryCacheWrapper memoryCache,
            IParticipantService participantService)
        {
            this.routeDataProvider = routeDataProvider;
            this.logger = logger;
            this.memoryCache = memoryCache;
            this.participantService = participantService;
            this.initializationCompleted = new TaskCompletionSource<bool>();
        }

        /// <inheritdoc />
        public async Task AddRouteMapAsync(RouteMapModel data, bool updateDb, CancellationToken token)
        {
            // Waits until the startup cleanup has finished, whether it succeeded or failed,
            // because the task is completed in a finally block.
            await this.initializationCompleted.Task;

            try
            {
                // A null ParticipantId makes .Value throw InvalidOperationException; the catch
                // below logs it and throws it again.
                var participant = await this.GetParticipantAsync(data.ParticipantId!.Value);
                if (participant is null)
                {
                    // An unknown participant is skipped silently: nothing goes to the database or
                    // the cache, and no error is raised.
                    return;
                }
                
                // Only the Device type takes the device path. Every other type goes to the user
                // route list.
                if (participant.Type == Share.Model.Users.ParticipantType.Device)
                {
                    await this.AddDeviceRouteMapAsync(data, updateDb, token);
                    return;
                }

                await this.AddUserRouteMapAsync(data, updateDb, token);
                return;
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on, so callers know the route was not stored.
                this.logger.LogError(ex, "Error inserting signaling route data.");
                throw;
            }
        }

        private async Task AddDeviceRouteMapAsync(RouteMapModel data, bool updateDb, CancellationToken token)
        {
            try
            {
                this.logger.LogDebug("Adding device route pid = {Pid}, cid = {Cid}, sid = {Sid}; updateDB = {UpdateDB}", data.ParticipantId, data.ConnectionId, data.ServerId, updateDb);
                if (updateDb)
                {
                    // The device path passes true as the second argument, and the user path passes
                    // false for it.
                    await this.routeDataProvider.UpsertAsync(data, true, token);
                }

                // The cache is written only after the upsert succeeds, so a failing database call
                // leaves the cache unchanged. Both keys then point at the same model instance.
                await this.memoryCache.SetValue(ConnectionIdKeyPrefix + data.ConnectionId, data, this.cacheExpiration);
                await this.memoryCache.SetValue(DevicePidKeyPrefix + data.ParticipantId, data, this.cacheExpiration);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error inserting device signaling route data, pid = {Pid}, cid = {Cid}", data.ParticipantId, data.ConnectionId);
                throw;
            }
        }

        private async Task AddUserRouteMapAsync(RouteMapModel data, bool updateDb, CancellationToken token)
        {
            try
            {
                this.logger.LogDebug("Adding user route map pid = {Pid}, cid = {Cid}, sid = {Sid}; updateDB = {UpdateDB}", data.ParticipantId, data.ConnectionId, data.ServerId, updateDb);
                
                if (updateDb)
                {
                    await this.routeDataProvider.UpsertAsync(data, false, token);
                }
                
                await this.memoryCache.SetValue(ConnectionIdKeyPrefix + data.ConnectionId, data, this.cacheExpiration);

                var key = UserPidKeyPrefix + data.ParticipantId;
                // The cached list is changed in place, under its lock, instead of being replaced.
                // If there is no cached list yet, nothing is added to the cache, and the next
                // lookup loads the full list from the database.
                var listRoute = this.memoryCache.GetValue<List<RouteMapModel>>(key);

                if (listRoute != null)
                {
                    lock (listRoute)
                    {
                        // Matching on ConnectionId means that re-adding a known connection leaves
                        // the list unchanged. The earlier model for that connection stays in
                        // place, even if the new one carries another ServerId.
                        if (!listRoute.Any(item => item.ConnectionId == data.ConnectionId))
                        {
                            this.logger.LogDebug("Adding user to Route Map Cache PId= {Pid}, cid = {Cid}, sid = {Sid}",data.ParticipantId, data.ConnectionId, data.ServerId);
                            listRoute.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error inserting user signaling route data, pid = {Pid}, cid = {Cid}", data.ParticipantId, data.ConnectionId);
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<RouteMapModel?> GetRouteMapByConnectionIdAsync(Guid connectionId, CancellationToken token)
        {
            await this.initializationCompleted.Task;
            // Waits for startup and then delegates. RefreshRouteMapCache calls the private method
            // directly, so it does not wait.
            return await this.GetRouteMapByCidAsync(connectionId, token);
        }
        private async Task<RouteMapModel?> GetRouteMapByCidAsync(Guid connectionId, CancellationToken token)
        {
            var key = ConnectionIdKeyPrefix + connectionId;
            
            // The factory runs only on a cache miss. It then loads the route from the database and
            // sets the expiry on the new entry.
            var result = await this.memoryCache.GetOrCreateAsync(key, async entry =>
            {
                this.logger.LogDebug("Getting route map from DB for participant cid = {Cid}", connectionId);
                try
                {
                    entry.AbsoluteExpirationRelativeToNow = this.cacheExpiration;
                    var dbData = await this.routeDataProvider.GetByCidAsync(connectionId, token);
                    // If the database returns several rows for one connection, only the first is
                    // used. An empty result gives null.
                    return dbData.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Error fetching signaling route data by cid = {Cid}", connectionId);
                    throw;
                }
            });

            return result;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<RouteMapModel>?> GetRouteMapByParticipantIdAsync(Guid participantId, CancellationToken token)
        {
            await this.initializationCompleted.Task;
            try
            {
                // Exceptions from the participant lookup reach the catch below, so the caller sees
                // the error rather than an empty result.
                var participant = await this.GetParticipantAsync(participantId);
                this.logger.LogDebug("GetRouteMapByParticipantIdAsync(): getting route for {User} of type {Type}", participantId, participant?.Type);
                if (participant is null)
                {
                    // An unknown participant gives an empty sequence rather than null.
                    return Array.Empty<RouteMapModel>();
                }

                var result = participant?.Type is Share.Model.Users.ParticipantType.Device
                    ? await this.GetDeviceRouteMapAsync(participantId, token)
                    : await this.GetUserRouteMapAsync(participantId, token);

                return result;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error getting route data for pid = {Pid}", participantId);
                throw;
            }
        }

        /// <summary>
        /// Reads through the device key, loading one route from the database on a miss.
        /// </summary>
        private async Task<IEnumerable<RouteMapModel>?> GetDeviceRouteMapAsync(Guid participantId, CancellationToken token)
        {
            var key = DevicePidKeyPrefix + participantId;

            var result = await this.memoryCache.GetOrCreateAsync(key, async entry =>
            {
                this.logger.LogDebug("Getting route map from DB for device pid = {Pid}", participantId);
                
                try
                {
                    entry.AbsoluteExpirationRelativeToNow = this.cacheExpiration;
                    return await routeDataProvider.GetDeviceByPidAsync(participantId, token);
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Error fetching signaling route data for device pid = {Pid}", participantId);
                    throw;
                }
            });

            // A single device route is wrapped in an array to fit the list return type. When the
            // device has no route, the result is an empty array.
            return result is not null
                ? new[] { result }
                : Array.Empty<RouteMapModel>();
        }

        /// <summary>
        /// Reads through the user key. On a miss it caches the list the provider returns, and that
        /// list object is the one that AddUserRouteMapAsync and RemoveRouteMapAsync later change in
        /// place.
        /// </summary>
        private async Task<List<RouteMapModel>?> GetUserRouteMapAsync(Guid participantId, CancellationToken token)
        {
            var key = UserPidKeyPrefix + participantId;

            var result = await this.memoryCache.GetOrCreateAsync(key, async entry =>
            {
                this.logger.LogDebug("Getting route map from DB for tech pid = {Pid}", participantId);
                
                try
                {
                    entry.AbsoluteExpirationRelativeToNow = this.cacheExpiration;
                    return await this.routeDataProvider.GetUserByPidAsync(participantId, token);
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Error fetching signaling route data for user pid = {Pid}", participantId);
                    throw;
                }
            });

            // A copy is returned, so callers can enumerate it while the cached list changes.
            if (result is null)
            {
                return result;
            }

            // Takes the same lock as the add and remove paths, so the copy never catches the list
            // halfway through a change.
            lock (result)
            {
                return new List<RouteMapModel>(result);
            }
        }

        /// <inheritdoc />
        [Obsolete("This should not be used")]
        public async Task<IEnumerable<RouteMapModel>> GetAllRouteMapAsync(CancellationToken token)
        {
            // Logged at critical level on every call, and then it still queries the database.
            this.logger.LogCritical("Obsolete method called: GetAllRouteMapAsync()");
            try
            {
                // All three filter fields are null; the provider decides what that filter returns.
                var requestRouteMapModel = new RouteMapModel { ConnectionId = null, ParticipantId = null, ServerId = null };
                return await this.routeDataProvider.GetDataAsync(requestRouteMapModel, token);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error fetching signaling route data.");
                throw;
            }
        }

        /// <inheritdoc />
        public async Task RemoveRouteMapAsync(Guid connectionId, Guid? participantId, string serverId, bool updateDb, CancellationToken token)
        {
            try
            {
                if (updateDb)
                {
                    // The database row is deleted by connection and server together. The cache
                    // clean-up below runs whether or not updateDb is set.
                    await this.routeDataProvider.DeleteAsync(connectionId, serverId, token);
                }

                // The connection entry is always evicted, even when no participant id is given.
                this.memoryCache.Remove(ConnectionIdKeyPrefix + connectionId);

                if (participantId != null)
                {
                    // Starts as null, so a failed lookup leaves it null.
                    Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model.MellerexParticipant? participant = null;
                    try
                    {
                        participant = await this.GetParticipantAsync(participantId.Value);
                    }
                    catch (Exception)
                    {
                        // Logged there; the removal and the caller's RouteRemovedEvent still go on.
                    }

                    // A null participant, from an unknown id or a failed lookup, takes the else
                    // branch. So a device whose lookup fails keeps its device entry until it
                    // expires, and only the user list for that id is checked.
                    if (participant?.Type == Share.Model.Users.ParticipantType.Device)
                    {
                        this.memoryCache.Remove(DevicePidKeyPrefix + participantId);
                    }
                    else
                    {
                        var key = UserPidKeyPrefix + participantId;
                        // When no list is cached nothing is done here; the next read loads a fresh
                        // list from the database.
                        var routeMaps = this.memoryCache.GetValue<List<RouteMapModel>>(key);
                        if (routeMaps != null)
                        {
                            this.logger.LogDebug("Removing user From Route Map Cache PId= {Pid}, cid = {Cid}, sid = {Sid}", key, connectionId, serverId);
                            lock (routeMaps)
                            {
                                // Removes every entry with this connection id, not just the first
                                // match.
                                routeMaps.RemoveAll(item => item.ConnectionId == connectionId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error removing signaling route data cid = {Cid}", connectionId);
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<RouteMapModel?> RefreshRouteMapCache(Guid connectionId)
        {
            try
            {
                var key = ConnectionIdKeyPrefix + connectionId;
                // Evicting first forces the next read to go to the database. Because it uses the
                // private getter with CancellationToken.None, it neither waits for startup nor can
                // be cancelled.
                this.memoryCache.Remove(key);

                return await this.GetRouteMapByCidAsync(connectionId, CancellationToken.None);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error refreshing signaling route data.");
                throw;
            }
        }

        /// <inheritdoc />
        public async Task DeleteAllByServerId(string serverId)
        {
            try
            {
                this.logger.LogDebug("Deleting signaling route map data");
                // Starts at 1 so the loop body runs at least once. The loop calls the batch delete
                // until a call reports zero rows; for example, results of 500, 500, 120 and then 0
                // mean four calls.
                var deleted = 1;
                while (deleted>0)
                        deleted = await this.routeDataProvider.BatchDeleteByServerIdAsync(serverId, CancellationToken.None);
                this.logger.LogDebug("Successfully deleted signaling route map data");
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one swallows the error. A failed cleanup still
                // lets startup complete, and the rows that were not deleted stay in the database.
                this.logger.LogError(ex, "Error deleting signaling route data for the server.");
            }
            finally
            {
                // Releases every call that is waiting on initialization, including those queued
                // before cleanup began.
                this.initializationCompleted.SetResult(true);
            }
        }
        
        private async Task<Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model.MellerexParticipant?> GetParticipantAsync(Guid participantId)
        {
            Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model.MellerexParticipant? participant;
            try
            {
                // Asks for a single id and takes the first result. A null or empty list gives
                // null, which callers treat as an unknown participant.
                var participantList = await this.participantService.GetByIds([participantId]);
                participant = participantList?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Logged here and then thrown again. RemoveRouteMapAsync catches it, so removal
                // goes on without the participant's type.
                this.logger.LogError(ex, "Error getting user by ID");
                throw;
            }
            return participant;
        }
    }
}
