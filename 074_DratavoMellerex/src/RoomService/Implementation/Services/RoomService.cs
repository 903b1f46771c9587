/*
 * Manages rooms and their members on top of a database, a process-local memory cache and two
 * notification channels: pub/sub events for other service instances, and named events pushed to
 * users' client connections. Reads go through GetRoomDataFromCacheAsync and
 * GetParticipantIdsFromCacheAsync, which load from the database on a miss. Writes update the
 * database first, then drop or rewrite the cache keys, then notify. Handlers for events from other
 * instances only drop or patch cache entries. Per-room locks serialize ownership transfers and
 * participant removals, a scheduler dictionary lets an explicit removal cancel a pending
 * inactivity removal, and activity marks are buffered until UpdateRoomsActivity writes them in one
 * batch.
 */
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.RoomService.Common.Configurations;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.RoomService.Implementation.Tracing;
using Dratavo.Mellerex.Share;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Metrics;
using Dratavo.Mellerex.Share.Model;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using ParticipantJoinEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.ParticipantJoinedEvent;
using RoomParticipantJoinedEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipantJoinedEvent;
using RoomParticipantPubSub = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipant;
using RoomParticipant = Dratavo.Mellerex.RoomService.Common.Contracts.RoomParticipant;
using RoomRemovedEvent = Dratavo.Mellerex.Share.Model.UniversalMessages.Room.RoomRemovedEvent;
using RoomRemovedPubSubEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomRemovedEvent;
using RoomOwnerChangedEvent = Dratavo.Mellerex.Share.Model.UniversalMessages.Room.RoomOwnerChangedEvent;
using RoomOwnerChangedPubSubEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomOwnerChangedEvent;
using RoomParticipantAddedEvent = Dratavo.Mellerex.Share.Model.UniversalMessages.Room.RoomParticipantAddedEvent;
using RoomParticipantAddedPubSubEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipantAddedEvent;

namespace Dratavo.Mellerex.RoomService.Implementation.Services;

/// <summary>
///     Implements <see cref="IRoomService" /> interface to interact with data access layer <see cref="IRoomDataProvider"/> and for service calls.
/// </summary>
public partial class RoomService : IRoomService
{
    private readonly IRoomDataProvider _roomDataProvider;
    private readonly IRoomParticipantDataProvider _roomParticipantDataProvider;
    private readonly IConnectionManager _connectionManager;
    private readonly IMessagingService _messagingService;
    private readonly IParticipantService _participantService;
    /// <summary>
    /// Hot subject fed by NotifyUserJoined. Join-wait tasks filter it by user and room, so they see
    /// only joins reported after they subscribe.
    /// </summary>
    private readonly Subject<ParticipantJoinEvent> _participantJoinedSubject = new();
    private readonly IMemoryCacheWrapper _memoryCache;
    private readonly IAsyncGranularLock _asyncLockManager;
    private readonly ILogger<RoomService> _logger;
    /// <summary>
    /// One token source per room whose inactivity grace period is running. An entry blocks a second
    /// schedule for that room, and CancelDelayedRemoval takes the entry out to cancel the wait.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _roomRemovalScheduler;
    /// <summary>
    /// Milliseconds; passed to DeleteInactiveRoomAsync as the inactivity threshold.
    /// </summary>
    private readonly int _roomTimeout;
    /// <summary>
    /// Milliseconds; used as the wait before an inactivity removal and sent to clients as
    /// ExpiresIn.
    /// </summary>
    private readonly int _roomTimeoutGracePeriod;
    /// <summary>
    /// Rooms with activity not yet written to the database. Only the keys matter, since every value
    /// stored is false.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, bool> _roomsActivityCache;
    /// <summary>
    /// Cache key prefixes combined with the room id, e.g. "Room." plus the id for the room entry.
    /// </summary>
    private const string RoomKeyPrefix = "Room.";
    private const string RoomParticipantsKeyPrefix = "RoomParticipants.";
    /// <summary>
    /// Lock key prefixes; GetLockKeyForParticipantRemove and GetLockKeyForTransferRoom append the
    /// room id.
    /// </summary>
    private const string RoomParticipantRemoveLockKeyPrefix = "ParticipantRemove.";
    private const string RoomTransferLockKeyPrefix = "Transfer.";
    private readonly TimeSpan _cacheExpiration;

    public RoomService(IRoomDataProvider roomDataProvider,
        IRoomParticipantDataProvider roomParticipantDataProvider, IConnectionManager connectionManager,
        IMessagingService messagingService,
        IParticipantService participantService, IMemoryCacheWrapper memoryCacheWrapper,
        IAsyncGranularLock asyncLockManager, ILogger<RoomService> logger, IOptions<RoomConfiguration> roomConfiguration)
    {
        _roomDataProvider = roomDataProvider;
        _roomParticipantDataProvider = roomParticipantDataProvider;
        _connectionManager = connectionManager;
        _messagingService = messagingService;
        _participantService = participantService;
        _memoryCache = memoryCacheWrapper;
        _asyncLockManager = asyncLockManager;
        _logger = logger;
        _roomRemovalScheduler = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        // Minutes converted to milliseconds, defaulting to 15 minutes when the options or the
        // value are missing; e.g. 15 × 60000 gives 900000.
        _roomTimeout = (roomConfiguration?.Value?.RoomTimeoutInMin ?? 15) * 60000;
        // Defaults to one minute, i.e. 60000 ms.
        _roomTimeoutGracePeriod = (roomConfiguration?.Value?.RoomTimeoutGracePeriodInMin ?? 1) * 60000;
        _roomsActivityCache = new ConcurrentDictionary<Guid, bool>();
        // Lifetime of every entry this class writes to the cache.
        _cacheExpiration = TimeSpan.FromMinutes(50);
    }

    /// <summary>
    ///     This function is to create a new room if it does not exist
    /// </summary>
    public async Task<Room?> CreateAsync(Room room, TimeSpan? waitJoinTimeout = null)
    {
        ArgumentNullException.ThrowIfNull(room);
        var awaitParticipantJoin = waitJoinTimeout != null; // Will await participant join only when a timeout is provided
        // An empty id lets the service pick one. The chosen id and creation time are written back
        // into the caller's room object.
        var roomId = room.Id == Guid.Empty ? Guid.NewGuid() : room.Id;
        room.Id = roomId;
        room.CreationTime = DateTime.UtcNow;
        var roomData = await _roomDataProvider.InsertAsync(room.ToDataModel());
        // A null insert result means the room was not created; no participant rows are written and
        // the caller gets null.
        if (roomData == null)
        {
            _logger.LogError("CreateAsync(): failed to add a new room id = {Id} to DB", roomId);
            return null;
        }
        _logger.LogDebug("CreateAsync(): room id = {Id} added to DB", roomId);
        var participants = room.Participants.Select(p => new RoomParticipantData
        {
            RoomId = roomId,
            ParticipantId = p.UserId
        });
        // Participant rows go straight to the database here. The cache is filled only after the
        // optional join wait succeeds.
        await _roomParticipantDataProvider.InsertAsync(participants);

        var tasks = new List<Task>();
        Task<bool>? awaitParticipantJoinTask = null;
        if (awaitParticipantJoin)
        {
            // The wait task is created, and so subscribed to the join subject, before
            // RoomCreatedEvent is published, so joins triggered by that event cannot be missed.
            // Its false result is treated below as a timeout.
            awaitParticipantJoinTask = CreateRoomParticipantsJoinTask(room.Id, room.Participants).WithTimeout((TimeSpan)waitJoinTimeout!);
            tasks.Add(awaitParticipantJoinTask);
        }

        // Goes only to the local server. OwnerId must be set, because casting a null owner throws.
        tasks.Add(_messagingService.PublishToLocalServerAsync(new RoomCreatedEvent
        {
            RoomId = room.Id,
            OwnerId = (Guid)room.OwnerId!,
            Participants = room.Participants.Select(x => new RoomParticipantPubSub {UserId = x.UserId}),
            Configurations = room.Configurations
        }));
        // Waits for the publish and, if present, the join wait together.
        await Task.WhenAll(tasks);

        // Result does not block here because WhenAll has already finished the task. Without a
        // timeout there is no task and this check is skipped.
        if (awaitParticipantJoinTask != null && !awaitParticipantJoinTask.Result)
        {
            _logger.LogError("CreateAsync(): Participant failed to join room id = {Id} in time", roomId);

            // The half-created room is deleted without archiving before the timeout is thrown. Its
            // cache keys were never set.
            await RemoveAsync(room.Id, false);
            throw new TimeoutException($"Room# {room.Id}: Participant failed to join room in time");
        }

        // Cache and return the created Room data
        await _memoryCache.Set(RoomKeyPrefix + roomId, roomData, _cacheExpiration);

        var participantIds = room.Participants.Select(p => p.UserId).ToList();
        // Seeds the member list from the input, so the next read needs no database call.
        await _memoryCache.Set(RoomParticipantsKeyPrefix + roomId, participantIds, _cacheExpiration);
        // Notify all participants - new room
        var messageData = new RoomParticipantAddedEvent
        {
            RoomId = room.Id,
            Participants = room.Participants.Select(x => x.UserId)
        };
        // Every member, the creator included, is told about the new room as a participant-added
        // event.
        await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_PARTICIPANT_ADDED", room.Participants.Select(x => x.UserId), messageData);

        RoomEvents.RoomCreatedEvent(roomId, room.OwnerId);

        ChatMetrics.IncrementRooms();

        // The contract comes from the stored row, but its participants are taken from the input
        // room rather than reloaded.
        var roomContract = roomData.ToContract();
        roomContract.Participants = room.Participants;
        return roomContract;
    }

    /// <summary>
    ///     This function is to get room details
    /// </summary>
    public async Task<Room?> GetAsync(Guid id)
    {
        var roomData = await GetRoomDataFromCacheAsync(id);
        // Both parts come from the cache, with database loads on a miss; an unknown room gives
        // null.
        return roomData != null ? roomData.ToContract(await GetParticipantIdsFromCacheAsync(roomData.Id)) : null;
    }

    /// <summary>
    ///     This function is to get room participants
    /// </summary>
    public async Task<IList<Guid>> GetRoomParticipants(Guid id) => await GetParticipantIdsFromCacheAsync(id);

    /// <summary>
    ///     Creates a new 1 on 1 room or retrieves the existing one
    /// </summary>
    public async Task<Room?> GetOrCreateP2PRoomAsync(Guid sender, Guid receiver)
    {
        // An existing one-to-one room for the pair is returned as is. Otherwise a new room owned
        // by the sender is created without any join wait.
        var p2PRoom = await _roomDataProvider.GetP2PRoomAsync(sender, receiver);
        if (p2PRoom != null)
        {
            return p2PRoom.ToContract();
        }

        // Create a new room
        var room = new Room
        {
            IsP2P = true,
            OwnerId = sender,
            RoomType = 0,
            Participants =
            [
                new RoomParticipant
                {
                    UserId = sender,
                },
                new RoomParticipant
                {
                    UserId = receiver,
                }
            ]
        };

        // Can be null if the room insert failed.
        room = await CreateAsync(room);
        return room;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<Room>> GetByParticipantExtendedAsync(Guid participantId, CancellationToken? cancellationToken = null)
    {
        var rooms = await GetByParticipantAsync(participantId, cancellationToken);
        // One batched lookup fetches the users of every unnamed room, with ids deduplicated. Named
        // rooms need no lookup.
        var participants = await _participantService
            .GetByIds(rooms
                .Where(r => string.IsNullOrEmpty(r.Name))
                .SelectMany(r => r.Participants)
                .Select(p => p.UserId)
                .Distinct());

        // The Select is lazy, so unnamed rooms get their generated name each time the result is
        // enumerated, not once here.
        return rooms.Select(r =>
        {
            if (string.IsNullOrEmpty(r.Name))
            {
                // Null lookup results are dropped, and users are matched to this room by id.
                var roomParticipants = participants.Where(p => p != null && r.Participants.Any(rp => rp.UserId == p.Id));
                r.Name = GetRoomName(roomParticipants!, participantId);
            }

            return r;
        });
    }

    /// <inheritdoc />
    public async Task<IEnumerable<Guid>?> SearchUserRooms(Guid userId, string searchText, RoomType roomType, int take = 10)
    {
        // The RoomType enum is passed as its integer value.
        return await _roomDataProvider.SearchUserRooms(userId, searchText, (int)roomType, take);
    }

    /// <inheritdoc />
    public async Task<RoomTransferResponse?> TransferRoom(Room room, UnifiedMessage<RoomTransferRequest> request)
    {
        // Sends the transfer request to the target user, keeps the target's response and, if it is
        // an acceptance, swaps ownership under the room's transfer lock. It returns the response
        // with Accepted forced to false if the swap fails.
        _logger.LogDebug("TransferRoom(): id = {RoomId}, target user = {Pid}", room.Id, request.Dst.UserId!);

        // Build requester's end point which will not be overridden to ensure preserving its originals, particularly in case of a connection loss
        var user = new MessageEndPoint(request.Src);
        // Starts as declined, so the requester gets Accepted false if no transfer response
        // arrives.
        var response = new RoomTransferResponse
        {
            RoomId = room.Id,
            Accepted = false
        };

        // Only a valid response from a target participant with the supplied Id will be processed,
        // other peers intercepted along the way to the target will have their response ignored
        MessageEndPoint? targetUser = null;
        // Each transfer response replaces the previous one, and the loop stops at the first
        // acceptance. Without an acceptance, the last response seen is returned.
        await foreach (var message in _connectionManager.SendRequestToUser<RoomTransferRequest>(request))
        {
            if (message?.Message is UnifiedMessage<RoomTransferResponse> transferResponse)
            {
                targetUser = new MessageEndPoint(transferResponse.Src);
                response = transferResponse.Body;

                if (response.Accepted)
                {
                    _logger.LogDebug("TransferRoom(): id = {RoomId}, accepted by user = {Pid} (cid = {Cid})", room.Id,
                        targetUser.UserId!, targetUser.ConnectionId);
                    break;
                }
            }
        }

        // Swap owners and notify the result
        if (response.Accepted && targetUser != null)
        {
            var transferResult = await RoomTransferAsync(room.Id, user, targetUser);
            if (!transferResult)
            {
                // In case of conflict during db update or a concurrent call being made to leave the room
                // by the target participant, force declining the transfer and alert the requester
                response.Accepted = false;
            }

            _logger.LogDebug("TransferRoom(): id = {RoomId}, transfer result: {Res}", room.Id, transferResult);
        }

        return response;
    }

    /// <inheritdoc />
    public async Task UpdateRoomOwner(Guid roomId, Guid userId)
    {
        _logger.LogDebug("UpdateRoomOwner(): id = {RoomId}, user = {Pid}", roomId, userId);
        // False from the database means the owner did not change, so the cache is left alone and
        // nothing is sent.
        if (!await _roomDataProvider.UpdateRoomOwner(roomId, userId))
        {
            return;
        }

        // Handle cache
        _memoryCache.Remove(RoomKeyPrefix + roomId);
        
        // Notify service participants
        var internalMessageEvt = new RoomOwnerChangedPubSubEvent {RoomId = roomId, UserId = userId};

        // Notify clients participants
        var unifiedMessageEvt = new RoomOwnerChangedEvent {RoomId = roomId, UserId = userId};
        var clientEventRecipients = await GetParticipantIdsFromCacheAsync(roomId);
        // The client event, the local pub/sub event and the activity mark run concurrently.
        await Task.WhenAll(new List<Task>
        {
            _connectionManager.SendEventToPeersAsyncByUserId("ROOM_OWNER_UPDATED", clientEventRecipients, unifiedMessageEvt),
            _messagingService.PublishToLocalServerAsync(internalMessageEvt),
            UpdateActivityTime(roomId) // Activity also occurs
        });
    }

    /// <inheritdoc />
    public async Task<IEnumerable<Room>> GetByParticipantAsync(Guid participantId, CancellationToken? cancellationToken = null)
    {
        // A null token becomes None, so the provider always gets a value.
        cancellationToken ??= CancellationToken.None;
        return (await _roomDataProvider.GetByParticipantId(participantId, cancellationToken.Value)).ToContract();
    }

    /// <inheritdoc />
    public async Task ScheduleRemovalOfInactiveRoom(Guid id)
    {
        _logger.LogDebug("ScheduleRemovalOfInactiveRoom(): id = {RoomId}", id);

        // Rows come from the database with their participant types. A participant id can repeat,
        // which the Distinct and GroupBy below collapse.
        var clientEventRecipients = (await _roomParticipantDataProvider.GetParticipantsExtAsync(id)).ToList();

        // Notify resources management services if any customer care participants
        await NotifyRoomRemovalLocalEvent(id, clientEventRecipients.Where(c => c.ParticipantType == (int)ParticipantType.CcpInternal).Select(c => c.ParticipantId).Distinct());

        // Wait for the grace period unless a removal is already scheduled or it gets cancelled
        if (!await WaitRemovalGracePeriodAsync(id))
        {
            return;
        }

        // The timeout is passed for the provider to judge inactivity. A count of zero means
        // nothing was deleted and only a debug line is logged.
        var roomRemoved = await _roomDataProvider.DeleteInactiveRoomAsync(id, _roomTimeout);
        if (roomRemoved > 0)
        {
            _logger.LogDebug("ScheduleRemovalOfInactiveRoom(): deleted room id = {RoomId}", id);

            InvalidateCache(id);

            // One entry per participant id, so each user gets a single ROOM_REMOVED event.
            var participantsByUserId = clientEventRecipients
                .GroupBy(c => c.ParticipantId)
                .Select(p => p.First())
                .ToList();
            // Notify sub services
            await _messagingService.PublishAsync(new RoomRemovedPubSubEvent { RoomId = id });

            await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_REMOVED", participantsByUserId.Select(x => x.ParticipantId),
                new RoomRemovedEvent { RoomId = id });

            RoomEvents.RoomRemovedEvent(id);
        }
        else
        {
            _logger.LogDebug("ScheduleRemovalOfInactiveRoom(): failed to delete room id = {RoomId}", id);
        }
    }

    /// <inheritdoc />
    public async Task RemoveAsync(Guid id, bool moveToArchive = true, Guid? requesterId = null)
    {
        _logger.LogDebug("RemoveAsync(): room id = {RoomId}", id);

        // Cancels any pending inactivity wait first, so WaitRemovalGracePeriodAsync returns false
        // and that path does not act on this room.
        CancelDelayedRemoval(id);
        // Recipients are read before the delete and cache invalidation, while the member list can
        // still be found.
        var clientEventRecipients = await GetParticipantIdsFromCacheAsync(id);
        var roomRemoved = await _roomDataProvider.DeleteWithRowCountAsync(id, moveToArchive);

        // Zero rows means the room was not deleted, so nothing is invalidated or announced.
        if (roomRemoved > 0)
        {
            InvalidateCache(id);

            // Notify sub services
            await _messagingService.PublishAsync(new RoomRemovedPubSubEvent { RoomId = id });
            // The event is sent as coming from the requester's endpoint.
            await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_REMOVED", clientEventRecipients,
                new MessageEndPoint(requesterId), new RoomRemovedEvent { RoomId = id });

            RoomEvents.RoomRemovedEvent(id);
        }
    }

    /// <inheritdoc />
    public async Task RemoveAllRoomsAsync(bool removeAdhoc, bool removeSupport)
    {
        _logger.LogDebug("RemoveAllRoomsAsync(): Adhoc = {Adhoc}, Support request ={Sr}", removeAdhoc, removeSupport);
        // The provider returns each deleted room with its participants. Each room then gets the
        // same clean-up and notifications as in RemoveAsync, one room at a time.
        var removedRooms = await _roomDataProvider.DeleteAllRoomsAsync(removeAdhoc, removeSupport);
        foreach (var (roomId, roomParticipants) in removedRooms)
        {
            CancelDelayedRemoval(roomId);
            InvalidateCache(roomId);

            await _messagingService.PublishAsync(new RoomRemovedPubSubEvent { RoomId = roomId });

            await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_REMOVED", roomParticipants,
                new RoomRemovedEvent { RoomId = roomId });
            
            RoomEvents.RoomRemovedEvent(roomId);
        }
    }

    /// <summary>
    /// Changes the support channel in the database for the rooms the provider picks, then publishes
    /// their ids so NotifyRoomSupportChannelChanged can patch cached copies.
    /// </summary>
    public async Task HandleSupportChannelChanged(int supportChannel)
    {
        var roomIds = await _roomDataProvider.UpdateSupportChannel(supportChannel);
        await _messagingService.PublishAsync(new RoomSupportChannelChangedEvent
        {
            RoomIds = roomIds,
            SupportChannel = supportChannel,
        });
    }

    /// <inheritdoc />
    public async Task JoinAsync(Guid id, MessageEndPoint endpoint, bool isTransfer = false)
    {
        // Property pattern: rejects both a null endpoint and an endpoint without a user id.
        if (endpoint is not {UserId: not null})
        {
            throw new InvalidOperationException("Endpoint requires to be set with user Id");
        }

        // The room must exist in the cache or database, otherwise joining throws.
        var room = await GetRoomDataFromCacheAsync(id);
        if (room == null)
        {
            throw new InvalidOperationException("Attempted to join a non existing room");
        }
        var userId = (Guid)endpoint.UserId!;

        // Internal communication to handle actual participants's list update
        var alreadyParticipant = (await GetParticipantIdsFromCacheAsync(id)).Any(p => p == endpoint.UserId);
        // Existing members skip the insert and its notifications, but still get the joined event
        // below, which carries their connection id.
        if (!alreadyParticipant)
        {
            var participants = new List<RoomParticipant> {new() { UserId = userId }};
            await AddParticipantsAsync(id, participants, isTransfer);
        }

        // Carries the connection id and the room's call, chat and room profile ids to local
        // subscribers.
        var message = new RoomParticipantJoinedEvent
        {
            RoomId = id,
            UserId = userId,
            ConnectionId = endpoint.ConnectionId,
            Configurations = new RoomConfigurations
            {
                CallProfileId = room.CallProfileId,
                ChatProfileId = room.ChatProfileId,
                RoomProfileId = room.RoomProfileId
            }
        };
        await _messagingService.PublishToLocalServerAsync(message);
        RoomEvents.ParticipantJoinedEvent(id, userId);
    }

    /// <summary>
    ///     This function is to notify when user joins a room that someone is waiting for
    /// </summary>
    public void NotifyUserJoined(ParticipantJoinEvent participantJoinedEvent)
    {
        _logger.LogInformation("User {UserId} joined room {RoomId}", participantJoinedEvent.UserId,
            participantJoinedEvent.RoomId);
        // Completes any pending join waits whose user and room match this event.
        _participantJoinedSubject.OnNext(participantJoinedEvent);
    }

    /// <summary>
    ///     This function is to notify when room has been removed
    /// </summary>
    public void NotifyRoomRemoved(RoomRemovedPubSubEvent roomRemovedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomRemovedEvent);
        // Clears both cache keys and both per-room locks for a room deleted elsewhere.
        InvalidateCache(roomRemovedEvent.RoomId);
    }

    /// <summary>
    ///     This function is to notify room message that happened remotely from another instance
    /// </summary>
    public void NotifyParticipantsAdded(RoomParticipantAddedPubSubEvent roomParticipantAddedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomParticipantAddedEvent);
        // Remove the participants cache so will be fetched again
        _memoryCache.Remove(RoomParticipantsKeyPrefix + roomParticipantAddedEvent.RoomId);
    }

    /// <summary>
    ///     This function is to notify when participants has left the room
    /// </summary>
    public void NotifyParticipantsRemoved(RoomParticipantsRemovedEvent roomParticipantRemovedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomParticipantRemovedEvent);
        // Only the member list is dropped; the room entry stays cached.
        _memoryCache.Remove(RoomParticipantsKeyPrefix + roomParticipantRemovedEvent.RoomId);
    }

    /// <summary>
    ///     This function is to notify when participants has wishes to open support request
    /// </summary>
    public void NotifyRoomSupportChannelChanged(RoomSupportChannelChangedEvent roomSupportChannelChangedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomSupportChannelChangedEvent);
        ArgumentNullException.ThrowIfNull(roomSupportChannelChangedEvent.RoomIds);
        foreach (var roomId in roomSupportChannelChangedEvent.RoomIds)
        {
            // Rooms not in the cache are skipped, since a later load reads the database.
            var room = _memoryCache.Get<RoomData>(RoomKeyPrefix + roomId);
            if (room != null)
            {
                room.SupportChannel = roomSupportChannelChangedEvent.SupportChannel;
            }
        }
    }

    /// <summary>
    ///     This function is to add participants to a room (uses for join and create)
    /// </summary>
    public async Task AddParticipantsAsync(Guid id, IList<RoomParticipant> participants, bool isTransfer = false)
    {
        // Sanity
        var room = await GetRoomDataFromCacheAsync(id);
        // An unknown room returns silently, unlike JoinAsync, which throws.
        if (room == null)
        {
            return;
        }

        var (shouldProceed, participantIds) = await InsertParticipants(id, participants);
        // No rows inserted means no activity mark and no notifications.
        if (!shouldProceed)
            return;

        await UpdateActivityTime(id);
        // The contract gets the full member list from InsertParticipants, so old and new members
        // are all notified.
        var roomContract = room.ToContract(participantIds);
        // Passing true also publishes the pub/sub added event, the kind NotifyParticipantsAdded
        // handles.
        await CreateAndSendRoomParticipantsJoinEventAsync(roomContract, participants, true, isTransfer);
    }

    /// <inheritdoc />
    public async Task AddParticipantWithTimeout(Guid id, RoomParticipant participant, TimeSpan waitJoinTimeout)
    {
        var room = await GetRoomDataFromCacheAsync(id);
        if (room == null)
        {
            return;
        }

        var addedParticipants = new List<RoomParticipant> {participant};
        var (shouldProceed, participantIds) = await InsertParticipants(id, addedParticipants);
        if (!shouldProceed)
            return;

        var messageData = new RoomParticipantAddedPubSubEvent
        {
            RoomId = id,
            Participants = addedParticipants.Select(x => new RoomParticipantPubSub
            {
                UserId = x.UserId
            })
        };
        var roomContract = room.ToContract(participantIds);
        // Created before the notifications go out, so the join they trigger is seen.
        var waitTask = CreateRoomParticipantsJoinTask(room.Id, addedParticipants).WithTimeout(waitJoinTimeout);

        // The first send includes pub/sub, and the join wait runs alongside it.
        await Task.WhenAll(new List<Task>
        {
            CreateAndSendRoomParticipantsJoinEventAsync(roomContract, addedParticipants, true), waitTask
        });

        // On timeout, the added participant is taken out again through the normal removal path
        // before the exception is thrown.
        if (waitTask != null && !waitTask.Result)
        {
            await RemoveParticipantsAsync(room.Id, new List<Guid> {participant.UserId});
            throw new TimeoutException($"Room# {room.Id}: Participants failed to join to room");
        }

        // After a confirmed join, activity is marked and clients are notified a second time,
        // without pub/sub.
        await UpdateActivityTime(id);
        await CreateAndSendRoomParticipantsJoinEventAsync(roomContract, addedParticipants, false);
    }

    /// <summary>
    ///     The function removes participant from a room and updates cache
    /// </summary>
    public async Task RemoveParticipantsAsync(Guid id, IList<Guid> participants, Guid? requesterId = null)
    {
        var room = await GetRoomDataFromCacheAsync(id);
        if (room == null)
        {
            return;
        }

        // True when the requester removes itself, as RoomTransferAsync does for the old owner.
        var isRequesterLeaving = requesterId.HasValue && participants.Any(p => p == requesterId);
        // Removals for one room run one at a time under its participant-remove lock, so the
        // room-deletion decision and its follow-up do not interleave. This lock key differs from
        // the transfer lock, so a call from RoomTransferAsync does not wait on itself.
        await _asyncLockManager.GetOrCreateLock(GetLockKeyForParticipantRemove(id)).LockAsync(async () =>
        {
            // The clean-up flag is off when the requester is leaving. In that case a room lacking
            // participants is deleted without first announcing the participant removal.
            var shallRoomBeRemoved = await OnRoomParticipantsRemoved(room, participants, !isRequesterLeaving, requesterId);
            if (shallRoomBeRemoved)
            {
                await RemoveAsync(id, requesterId: requesterId);
            }
            else
            {
                // The room stays, so only the participants are removed and announced.
                await HandleRoomParticipantsRemovedAsync(room, participants, requesterId);
            }
        });
    }

    /// <inheritdoc />
    public async Task RemoveParticipantsAsync(IList<Guid> participants)
    {
        if (participants == null || participants.Count == 0)
        {
            return;
        }

        // Get all room with participants
        var roomsWithParticipants = new Dictionary<Guid, (RoomData room, List<Guid> participantIds)>();
        foreach (var pid in participants)
        {
            var rooms = await GetByParticipantAsync(pid);
            if (rooms != null)
            {
                foreach (var r in rooms)
                {
                    // The tuple is a copy, but its list is a reference, so adding to it updates
                    // the entry already in the dictionary.
                    if (roomsWithParticipants.TryGetValue(r.Id, out var item))
                    {
                        item.participantIds.Add(pid);
                    }
                    else
                    {
                        // A room seen for the first time starts with a list holding this
                        // participant, stored with the room converted back to its data model.
                        item.participantIds = [pid];
                        roomsWithParticipants.Add(r.Id, (r.ToDataModel(), item.participantIds));
                    }
                }
            }
        }

        var roomsToRemove = new List<Guid>();
        foreach (var roomWithParticipants in roomsWithParticipants)
        {
            // Clean-up is on for every room, so rooms lacking participants announce the removal
            // before they are deleted.
            var shallRoomBeRemoved = await OnRoomParticipantsRemoved(roomWithParticipants.Value.room, roomWithParticipants.Value.participantIds, true);
            if (shallRoomBeRemoved)
            {
                roomsToRemove.Add(roomWithParticipants.Key);
            }
        }

        // Actual removal has to be done outside of the loop as it changes the list (and this, crashes)
        var removeTasks = new List<Task>();
        foreach (var r in roomsToRemove)
        {
            // Deleted rooms are dropped, so the announcement loop below skips them.
            roomsWithParticipants.Remove(r);
            removeTasks.Add(RemoveAsync(r));
        }

        // Room deletions run concurrently.
        await Task.WhenAll(removeTasks);

        // Notify all chat participants (send the new updated list and hence running it after remove)
        foreach (var (room, participantIds) in roomsWithParticipants.Values)
        {
            await HandleRoomParticipantsRemovedAsync(room, participantIds);
        }
    }

    /// <inheritdoc />
    public async Task UpdateActivityTime(Guid id, bool immediately = false)
    {
        // Immediate mode writes the current UTC time at once. Deferred mode only marks the room,
        // and repeated marks collapse into one key until UpdateRoomsActivity writes them.
        if (immediately)
        {
            await _roomDataProvider.UpdateRoomActivity(id, DateTime.UtcNow);
        }
        else
        {
            // Provides a redundancy of a stalled or crashed process trying to update the activity time
            _roomsActivityCache.AddOrUpdate(id, false, (_, _) => false);
        }
    }
    
    /// <summary>
    ///     Updates the rooms activity time
    /// </summary>
    public async Task UpdateRoomsActivity(CancellationToken cancellationToken)
    {
        // Handle activity
        var roomIds = new List<Guid>();
        // Each key is claimed with TryRemove, so a concurrent flush cannot write the same key
        // twice, and a key added during the loop is either taken now or kept for the next flush.
        foreach (var (id, _) in _roomsActivityCache)
        {
            if (_roomsActivityCache.TryRemove(id, out _))
            {
                roomIds.Add(id);
            }
        }

        // No database call when nothing was marked.
        if (roomIds.Count > 0)
        {
            await _roomDataProvider.UpdateRoomsActivity(roomIds, cancellationToken);
        }
    }

    /// <summary>
    ///     Notifies participants that room has been removed
    /// </summary>
    public async Task NotifyRoomRemovedAck<T>(UnifiedMessage<T> message, Guid userId) where T : RequestBody => await _connectionManager.SendEventToPeerAsyncByUserId(message, userId);

    /// <summary>
    ///     This function is to invalidate the cache for a given room id
    /// </summary>
    private void InvalidateCache(Guid roomId)
    {
        // Removes both cache keys and both lock keys for the room, so later calls rebuild them
        // from scratch.
        _memoryCache.Remove(RoomKeyPrefix + roomId);
        _memoryCache.Remove(RoomParticipantsKeyPrefix + roomId);
        _asyncLockManager.Delete(GetLockKeyForTransferRoom(roomId)); // Leftovers of a concurrent transfer which has not completed can cause an orphan room
        _asyncLockManager.Delete(GetLockKeyForParticipantRemove(roomId));
    }

    /// <summary>
    ///     Generates name of the room based on participants
    /// </summary>
    private string GetRoomName(IEnumerable<MellerexParticipant?> roomParticipants, Guid participantId)
    {
        var userId = participantId;
        // Joins the other members' display names, one per user id, sorted by name. For example,
        // members named "Beta" and "Alpha" plus the caller give "Alpha, Beta".
        return string.Join(", ",
            roomParticipants.Where(p => p.Id != userId).DistinctBy(p => p.Id)
                .Select(x => x.DisplayName).OrderBy(name => name));
    }

    /// <summary>
    ///     Handle event to participants that room is going to be removed due to inactivity
    /// </summary>
    private async Task NotifyRoomRemovalLocalEvent(Guid roomId, IEnumerable<Guid> userIds)
    {
        // ExpiresIn is the grace period in milliseconds, e.g. 60000 for the default one minute.
        var roomInactiveEvt = new RoomInactivityEvent {RoomId = roomId, ExpiresIn = _roomTimeoutGracePeriod};
        await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_INACTIVITY", userIds,roomInactiveEvt);
    }

    /// <summary>
    /// Runs the ownership swap under the room's transfer lock and returns false when the room is
    /// gone or the requester no longer owns it.
    /// </summary>
    private async Task<bool> RoomTransferAsync(Guid roomId, MessageEndPoint requester, MessageEndPoint targetUser)
    {
        // Granular lock to allow concurrent operations on divergent resources (rooms) when not restricted to
        return await _asyncLockManager.GetOrCreateLock(GetLockKeyForTransferRoom(roomId)).LockAsync(async () =>
        {
            // The room is re-read inside the lock, so an ownership change made while waiting for
            // the target's answer is seen.
            var room = await GetAsync(roomId);
            var requesterId = requester.UserId!.Value;
            var targetUserId = targetUser.UserId!.Value;

            // Safety: ensure that requester is still the owner before transferring
            if (room is null || room.OwnerId != requesterId)
            {
                return false;
            }

            // Swap owners: this ensures atomicity and allows subscribing services who manage resources (eg. RCM)
            // to handle the transfer of the owner's license
            await UpdateRoomOwner(room.Id, targetUserId);

            // Add member (already a participant, so need to trigger join and associate ws connection)
            await JoinAsync(room.Id, targetUser, true);

            // Remove member
            await RemoveParticipantsAsync(room.Id, new List<Guid> {requesterId}, requesterId);

            return true;
        });
    }

    /// <summary>
    ///     Waits for the inactivity grace period before a room removal, unless cancelled or already scheduled
    /// </summary>
    /// <returns>returns true if the grace period elapsed</returns>
    private async Task<bool> WaitRemovalGracePeriodAsync(Guid roomId)
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource();
            // A room already waiting keeps its first schedule; a second caller returns false and
            // does nothing.
            if (!_roomRemovalScheduler.TryAdd(roomId, cancellationTokenSource))
            {
                return false;
            }

            // CancelDelayedRemoval takes the entry out and cancels this token, which throws here
            // and makes the method return false.
            await Task.Delay(_roomTimeoutGracePeriod, cancellationTokenSource.Token);
            // On normal completion the entry is removed, so a later schedule can start.
            _roomRemovalScheduler.TryRemove(roomId, out _);
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }

    /// <summary>
    ///     Cancels a scheduled removal of a room
    /// </summary>
    private void CancelDelayedRemoval(Guid roomId)
    {
        // TryRemove means only one caller gets the token source to cancel.
        if (!_roomRemovalScheduler.TryRemove(roomId, out var cancellationTokenSource))
        {
            return;
        }

        try
        {
            cancellationTokenSource.Cancel();
        }
        catch
        {
            // The scheduled removal may have already completed and disposed its token source
        }
    }

    /// <summary>
    ///     Gets the room data from cache or fetches it from DB
    /// </summary>
    private async Task<RoomData?> GetRoomDataFromCacheAsync(Guid roomId)
    {
        return await _memoryCache.GetOrCreateAsync<RoomData>(RoomKeyPrefix + roomId, async (MemoryCacheEntryOptions entry) =>
        {
            try
            {
                // A loaded entry expires after the fixed cache lifetime of 50 minutes.
                entry.AbsoluteExpirationRelativeToNow = _cacheExpiration;
                var rooms = await _roomDataProvider.GetRoomByRoomId(roomId, CancellationToken.None);
                // The first matching row, or null when the provider returns none.
                return rooms?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Logged, then rethrown so the failure reaches the caller.
                _logger.LogError(ex, "Error fetching room by room ID {RoomId}", roomId);
                throw;
            }
        });
    }

    /// <summary>
    ///     Gets the room participant ids from cache or fetches them from DB
    /// </summary>
    private async Task<List<Guid>> GetParticipantIdsFromCacheAsync(Guid roomId)
    {
        return await _memoryCache.GetOrCreateAsync<List<Guid>>(RoomParticipantsKeyPrefix + roomId, async (MemoryCacheEntryOptions entry) =>
        {
            try
            {
                entry.AbsoluteExpirationRelativeToNow = _cacheExpiration;
                // Loads the member ids from the database under the same fixed lifetime.
                return await _roomParticipantDataProvider.GetByRoomIdAsync(roomId, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error fetching room participants by room ID {RoomId}", roomId);
                throw;
            }
        });
    }

    /// <summary>
    /// Lock keys are per room, so operations on different rooms do not block each other.
    /// </summary>
    private static string GetLockKeyForParticipantRemove(Guid roomId) => RoomParticipantRemoveLockKeyPrefix + roomId;

    private static string GetLockKeyForTransferRoom(Guid roomId) => RoomTransferLockKeyPrefix + roomId;
}
