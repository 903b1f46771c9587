/*
 * Manages the lifetime of rooms: creating them, adding and removing participants, transferring
 * ownership, and deleting them when they empty out or stay inactive. Room rows and participant id
 * lists are read through a memory cache keyed by room id and backed by the room and
 * room-participant data providers; writes go to the database first, and the cache is then updated
 * or evicted. Most changes fan out twice: as a pub/sub event through the messaging service, and as
 * a named event sent to connected peers by user id. Joins reported through NotifyUserJoined feed a
 * subject that room creation and add-with-timeout wait on. Per-room async locks serialize
 * participant removal and ownership transfer, and a dictionary of cancellation sources lets an
 * explicit removal cancel a pending inactivity grace period.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.Share;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Metrics;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RoomConfigurations = Dratavo.DorriRo.LiveSupport.Share.Model.Configuration.RoomConfigurations;
using RoomParticipant = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts.RoomParticipant;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.Services;

/// <summary>
/// The dictionaries and the subject below are instance state shared by every call on this object,
/// so concurrent requests for the same room meet through them.
/// </summary>
public class RoomService : IRoomService
{
    private readonly IRoomDataProvider _roomDataProvider;
    private readonly IRoomParticipantDataProvider _roomParticipantDataProvider;
    private readonly IConnectionManager _connectionManager;
    private readonly IMessagingService _messagingService;
    private readonly IParticipantService _participantService;
    private readonly IExternalAccessControlService _accessControlService;
    /// <summary>
    /// Receives every ParticipantJoinedEvent passed to NotifyUserJoined, and
    /// WaitingToParticipantJoinAsync filters it per user and room. A Subject does not replay, so a
    /// waiter never sees a join that was pushed before it subscribed.
    /// </summary>
    private readonly Subject<ParticipantJoinedEvent> _participantJoinedSubject;
    private readonly IMemoryCacheWrapper _memoryCache;
    /// <summary>
    /// Hands out named async locks. The keys from GetRoomTokenKey and GetTransferLockKey serialize
    /// removal and transfer per room, and RemoveRoomCacheKeys deletes both when the room goes.
    /// </summary>
    private readonly IAsyncGranularLock _asyncLock;
    private readonly ILogger<RoomService> _logger;

    // room remove token cache
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _roomRemovalTokens;
    /// <summary>
    /// Inactivity threshold in milliseconds, passed to DeleteInactiveRoomAsync. With the default of
    /// 15 minutes it is 15 * 60 * 1000 = 900000.
    /// </summary>
    private readonly int _roomTimeoutMs;
    /// <summary>
    /// Grace period in milliseconds between the inactivity warning and the delete attempt. It is
    /// also sent to clients as ExpiresIn; the default of 1 minute gives 60000.
    /// </summary>
    private readonly int _roomTimeoutGracePeriodMs;
    // room activity update dictionary
    private readonly ConcurrentDictionary<Guid, bool> _roomActivityUpdates;

    /// <summary>
    /// Each prefix plus the room id forms a key, for example "Room." + id for the cached RoomData.
    /// The participant-remove and transfer prefixes are used only as lock names.
    /// </summary>
    private const string RoomCacheKeyPrefix = "Room.";
    private const string RoomParticipantsCacheKeyPrefix = "RoomParticipants.";
    private const string ParticipantRemoveKeyPrefix = "ParticipantRemove.";
    private const string TransferKeyPrefix = "Transfer.";

    /// <summary>
    /// Duration of cache entry for room and participant
    /// </summary>
    private readonly TimeSpan _cacheEntryDuration;

    public RoomService(IRoomDataProvider roomDataProvider,
        IRoomParticipantDataProvider roomParticipantDataProvider,
        IConnectionManager connectionManager, IMessagingService messagingService,
        IParticipantService participantService, IExternalAccessControlService chatAccessControlService,
        IMemoryCacheWrapper memoryCacheWrapper, IAsyncGranularLock asyncLockManager, ILogger<RoomService> logger,
        IOptions<RoomConfiguration> roomConfiguration)
    {
        _roomDataProvider = roomDataProvider;
        _roomParticipantDataProvider = roomParticipantDataProvider;
        _connectionManager = connectionManager;
        _messagingService = messagingService;
        _participantService = participantService;
        _accessControlService = chatAccessControlService;
        _participantJoinedSubject = new Subject<ParticipantJoinedEvent>();
        _memoryCache = memoryCacheWrapper;
        _asyncLock = asyncLockManager;
        _logger = logger;
        _roomRemovalTokens = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        // A null options object, a null Value or a null setting each fall back to 15 minutes
        // before the conversion to milliseconds.
        _roomTimeoutMs = (roomConfiguration?.Value?.RoomTimeoutInMin ?? 15) * 60 * 1000;
        _roomTimeoutGracePeriodMs = (roomConfiguration?.Value?.RoomTimeoutGracePeriodInMin ?? 1) * 60 * 1000;
        _roomActivityUpdates = new ConcurrentDictionary<Guid, bool>();
        // Room rows and participant lists stay cached for 50 minutes after each write, unless the
        // notify or removal methods evict them sooner.
        _cacheEntryDuration = TimeSpan.FromMinutes(50);
    }
    /// <summary>
    /// Inserts the room and its participants, announces the creation, optionally waits for the
    /// participants to join, then fills the cache and notifies peers. Returns null if the room
    /// insert yields no row. When a wait was requested and not met in time, it deletes the room
    /// without archiving and throws TimeoutException.
    /// </summary>
    public async Task<Common.Contracts.Room> CreateAsync(Common.Contracts.Room room, TimeSpan? waitJoinTimeout = null)
    {
        ArgumentNullException.ThrowIfNull(room);

        var awaitParticipantJoin = waitJoinTimeout is not null;

        // An empty id is replaced with a new one. The chosen id and the creation time are written
        // back onto the caller's room object, so the caller sees them change.
        var roomId = room.Id == Guid.Empty ? Guid.NewGuid() : room.Id;
        room.Id = roomId;
        room.CreationTime = DateTime.UtcNow;

        var roomData = await _roomDataProvider.InsertAsync(RoomDataConverter.ToDataModel(room));
        if (roomData == null)
        {
            _logger.LogError("CreateAsync(): failed to add a new room id = {Id} to DB", roomId);
            return null;
        }

        _logger.LogDebug("CreateAsync(): room id = {Id} added to DB", roomId);

        // Lazy projection that the insert below enumerates; a room with no participants gives an
        // empty sequence. The returned row count is not used.
        var roomParticipantsTable = room.Participants.Select(p => new RoomParticipantData
        {
            RoomId = roomId,
            ParticipantId = p.UserId
        });
        await _roomParticipantDataProvider.InsertAsync(roomParticipantsTable);

        var tasks = new List<Task>();
        Task<bool> awaitParticipantJoinTask = null;
        if (awaitParticipantJoin)
        {
            // ToTask subscribes to the join subject right here, before the creation event is
            // published below, so a join prompted by that event is still observed. The caller then
            // reads the bool from this WithTimeout task as the in-time result.
            awaitParticipantJoinTask = ((Task)WaitingToParticipantJoinAsync(room.Id, room.Participants))
                .WithTimeout(waitJoinTimeout.Value);
            tasks.Add(awaitParticipantJoinTask);
        }

        // OwnerId.Value throws when the room has no owner, and at that point the room rows are
        // already in the database.
        tasks.Add(_messagingService.PublishToLocalServerAsync(new RoomCreatedEvent
        {
            RoomId = room.Id,
            OwnerId = room.OwnerId.Value,
            Participants = room.Participants.Select(x => new Share.PubSub.Contract.Events.RoomParticipant
            {
                UserId = x.UserId
            }),
            Configurations = room.Configurations
        }));


        // Wait until participant has joined if required to do so
        await Task.WhenAll(tasks);

        // Reading Result does not block here, because WhenAll above has already completed.
        if (awaitParticipantJoinTask is not null && !awaitParticipantJoinTask.Result)
        {
            _logger.LogError("CreateAsync(): Participant failed to join room id = {Id} in time", roomId);
            // moveToArchive is false, so a room whose participants never joined is deleted rather
            // than archived.
            await RemoveAsync(room.Id,false);
            throw new TimeoutException($"Room# {room.Id}: Participant failed to join room in time");
        }

        // The cache is filled only after a successful wait, so a room rolled back by a timeout is
        // never cached on this path.
        await _memoryCache.SetValue(RoomCacheKeyPrefix + roomId, roomData, _cacheEntryDuration);

        var participants = room.Participants.Select(p => p.UserId).ToList();
        await _memoryCache.SetValue(RoomParticipantsCacheKeyPrefix + roomId, participants, _cacheEntryDuration);

        var roomParticipantAddedEvt = new Share.Model.UniversalMessages.Room.RoomParticipantAddedEvent
        {
            RoomId = room.Id,
            Participants = room.Participants.Select(x => x.UserId),
        };

        // Every initial participant receives the full list of participant ids, keyed by user id.
        await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_PARTICIPANT_ADDED",
            room.Participants.Select(x => x.UserId), roomParticipantAddedEvt);

        RoomEvents.RoomCreatedEvent(roomId, room.OwnerId);

        ChatMetrics.IncrementRooms();

        // The contract is built from the row the insert returned, with the caller's participant
        // list attached as given.
        var createdRoom = RoomDataConverter.ToContract(roomData);
        createdRoom.Participants = room.Participants;

        return createdRoom;
    }

    /// <summary>
    /// Combines the cached room row with the cached participant ids. Returns null when no row
    /// exists for the id.
    /// </summary>
    public async Task<Common.Contracts.Room> GetAsync(Guid id)
    {
        var roomData = await GetRoomAsync(id);

        if (roomData != null)
        {
            // Retrieve the current list of room participants from the db
            var participants = await GetRoomParticipants(roomData.Id);

            return RoomDataConverter.ToContract(roomData, participants);
        }

        return null;
    }

    public async Task<IList<Guid>> GetRoomParticipants(Guid id)
    {
        return await GetRoomParticipantsFromCacheOrDbAsync(id);
    }

    /// <summary>
    /// Returns the participant's rooms. Any room whose stored name is empty gets a display name
    /// built from the other participants' display names.
    /// </summary>
    public async Task<IEnumerable<Common.Contracts.Room>> GetByParticipantExtendedAsync(Guid participantId,
        CancellationToken? cancellationToken = null)
    {
        var rooms = await GetByParticipantAsync(participantId, cancellationToken);

        // Generating room name on the fly because it is not saved in DB.
        var participants = await _participantService.GetByIds(rooms.Where(r => string.IsNullOrEmpty(r.Name)).SelectMany(r => r.Participants)
            .Select(p => p.UserId)
            .Distinct());

        // One GetByIds call covers every unnamed room, and each room then picks out its own
        // members. For example, unnamed rooms A (me, x, y) and B (me, z) lead to a single lookup
        // of me, x, y and z. This Select is deferred, so names are assigned whenever the returned
        // sequence is enumerated.
        return rooms.Select(r =>
        {
            if (string.IsNullOrEmpty(r.Name))
            {
                // Null entries from the lookup are skipped before matching on id.
                var participantsInRoom = participants
                    .Where(p => p is not null && r.Participants.Any(rp => rp.UserId == p.Id));

                r.Name = GetRoomName(participantsInRoom, participantId);
            }
            return r;
        });
    }

    /// <summary>
    /// The room type is passed as its integer value, and take, which defaults to 10, is passed
    /// through unchanged.
    /// </summary>
    public async Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, RoomType roomType, int take = 10)
    {
        return await _roomDataProvider.SearchUserRooms(userId, searchText, (int)roomType, take);
    }

    /// <summary>
    /// Asks the target user to take over the room and moves ownership if one of their connections
    /// accepts. The response starts as not accepted and stays that way if the target is unknown,
    /// has no external id, is refused by access control, or no connection accepts.
    /// </summary>
    public async Task<RoomTransferResponse> TransferRoom(Common.Contracts.Room room, UnifiedMessage<RoomTransferRequest> request)
    {
        _logger.LogDebug("TransferRoom(): id = {RoomId}, target user = {Pid}", room.Id, request.Dst.UserId);
        var user = new MessageEndPoint(request.Src);
        var response = new RoomTransferResponse
        {
            RoomId = room.Id,
            Accepted = false
        };

        // Dst.UserId.Value throws if the destination carries no user id.
        var participant = await _participantService.GetByIds([request.Dst.UserId.Value]);
        var externalId= participant.FirstOrDefault()?.ExternalId;
        // An unknown target participant or one without an external id cannot be checked, so the
        // transfer is not accepted.
        if (externalId is null)
        {
            return response;
        }
        // externalId must parse as a Guid; otherwise the Guid constructor throws FormatException.
        var isAllowed= await _accessControlService.IsAllowed(new Guid(externalId), "SupportRequest");
        if (!isAllowed)
        {
            return response;
        }
        MessageEndPoint targetUser = null;
        // Wait for the participant
        await foreach (var connectionMessage in _connectionManager.SendRequestToUser(request))
        {
            // Every transfer reply overwrites the response, and the first acceptance ends the
            // loop. If one connection rejects and a second accepts, the result is the acceptance
            // from the second, and targetUser is that second connection.
            if (connectionMessage?.Message is UnifiedMessage<RoomTransferResponse> transferResponse)
            {
                targetUser = new MessageEndPoint(transferResponse.Src);
                response = transferResponse.Body;
                if (response.Accepted)
                {
                    _logger.LogDebug("TransferRoom(): id = {RoomId}, accepted by user = {Pid} (cid = {Cid})",
                        room.Id, targetUser.UserId, targetUser.ConnectionId);

                    break;
                }
            }
        }

        // The private overload reloads the room and, under a per-room transfer lock, checks again
        // that the requester is the owner.
        if (response.Accepted && targetUser is not null)
        {
            // Move room from one participant to another.
            var result = await TransferRoom(room.Id, user, targetUser);
            if (result)
            {
                // The transferred event goes to the local server only, while removal events below
                // use PublishAsync.
                await _messagingService.PublishToLocalServerAsync(new RoomTransferredEvent
                {
                    RoomId = room.Id,
                    RequesterId = request.Src.UserId.Value,
                    TargetId = request.Dst.UserId.Value
                });
            }
            else
            {
                // server won't perform any action if either room doesn't exist or the requester is not the room owner
                response.Accepted = false;
            }

            _logger.LogDebug("TransferRoom(): id = {RoomId}, transfer result: {Res}", room.Id, result);
        }

        return response;
    }

    /// <summary>
    /// Changes the owner in the database. Only when the provider reports success does it evict the
    /// cached room row and notify peers, the local server and the activity tracker in parallel.
    /// </summary>
    public async Task UpdateRoomOwner(Guid roomId, Guid userId, Guid? requesterId = null)
    {
        _logger.LogDebug("UpdateRoomOwner(): id = {RoomId}, user = {Pid}", roomId, userId);

        if (await _roomDataProvider.UpdateRoomOwner(roomId, userId))
        {
            // Evicting rather than editing makes the next GetRoomAsync reload the row with the new
            // owner.
            _memoryCache.Remove(RoomCacheKeyPrefix + roomId);

            var internalMessageEvt = new Share.PubSub.Contract.Events.RoomOwnerChangedEvent
            {
                RoomId = roomId,
                UserId = userId,
                RequesterId = requesterId
            };

            var unifiedMessageEvt = new Share.Model.UniversalMessages.Room.RoomOwnerChangedEvent()
            {
                RoomId = roomId,
                UserId = userId
            };

            // The peers are the current participants. During a transfer this runs before
            // JoinAsync, so a target who is not yet a participant is not among them.
            var peers = await GetRoomParticipantsFromCacheOrDbAsync(roomId);

            await Task.WhenAll(new List<Task>
            {
                _connectionManager.SendEventToPeersAsyncByUserId("ROOM_OWNER_UPDATED", peers, unifiedMessageEvt),
                _messagingService.PublishToLocalServerAsync(internalMessageEvt),
                UpdateActivityTime(roomId)
            });
        }
    }
    /// <summary>
    /// Reads straight from the database and bypasses the room cache. A null token becomes
    /// CancellationToken.None.
    /// </summary>
    public async Task<IEnumerable<Common.Contracts.Room>> GetByParticipantAsync(Guid participantId,
        CancellationToken? cancellationToken = null)
    {
        var rooms = await _roomDataProvider.GetByParticipantId(participantId, cancellationToken ?? CancellationToken.None);
        return RoomDataConverter.ToContract(rooms);
    }

    /// <summary>
    /// Warns participants that the room went inactive, waits out the grace period, then deletes the
    /// room only if the database still finds it inactive for the configured timeout. A concurrent
    /// call for the same room returns right after sending its warning. A RemoveAsync during the
    /// wait cancels it. In both cases nothing is deleted here.
    /// </summary>
    public async Task ScheduleRemovalOfInactiveRoom(Guid id)
    {
        _logger.LogDebug("ScheduleRemovalOfInactiveRoom(): id = {RoomId}", id);

        // Participant details are read once, before the wait. The same snapshot is used for the
        // removal broadcast, so anyone added during the grace period is not in it.
        var clientEventRecipients = (await _roomParticipantDataProvider.GetParticipantsExtAsync(id)).ToList();

        // Notify peers of inactivity start
        // CLI-4301 - Server should inactivate room if every client is either inactive or disconnected.
        await NotifyRoomHasBeenInactivated(id, clientEventRecipients.Where(c => c.ParticipantType == 1).Select(c => c.ParticipantId).Distinct());

        if (!await WaitForRoomRemovalGracePeriod(id))
        {
            return;
        }

        // The provider receives the timeout in milliseconds and returns a row count. Zero means
        // the room was no longer eligible or already gone, and then no events are sent.
        if (await _roomDataProvider.DeleteInactiveRoomAsync(id, _roomTimeoutMs) > 0)
        {
            _logger.LogDebug("ScheduleRemovalOfInactiveRoom(): deleted room id = {RoomId}", id);

            RemoveRoomCacheKeys(id);

            // Keeps the first row for each participant id, since the extended list can hold
            // several rows for the same user.
            var participantsByUserId = clientEventRecipients.GroupBy(c => c.ParticipantId).Select(p => p.First()).ToList();

            // The pub/sub event goes out before peers are told. It carries no requester, because
            // the server initiated the removal.
            await _messagingService.PublishAsync(new Share.PubSub.Contract.Events.RoomRemovedEvent
            {
                RoomId = id
            });

            // CLI-4301 - add event broadcasting only if room removed event
            await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_REMOVED",
                participantsByUserId.Select(x => x.ParticipantId), new Share.Model.UniversalMessages.Room.RoomRemovedEvent
                {
                    RoomId = id
                });

            RoomEvents.RoomRemovedEvent(id);
        }
        else
        {
            _logger.LogDebug("ScheduleRemovalOfInactiveRoom(): failed to delete room id = {RoomId}", id);
        }
    }

    /// <summary>
    /// Deletes or archives the room and tells everyone. It first cancels any pending inactivity
    /// grace period, so ScheduleRemovalOfInactiveRoom for this room stops waiting and returns
    /// without deleting.
    /// </summary>
    public async Task RemoveAsync(Guid id, bool moveToArchive = true,Guid? requesterId = null)
    {
        _logger.LogDebug("RemoveAsync(): room id = {RoomId}", id);

        RemoveRoomTokenCacheAndCancelSource(id);

        // Recipients are read before the delete and the cache eviction, while the participant list
        // can still be found.
        var clientEventRecipients = await GetRoomParticipantsFromCacheOrDbAsync(id);

        // A count of zero, for example when another caller already removed the room, skips all
        // notifications, so removing the same room twice notifies only once.
        if (await _roomDataProvider.DeleteWithRowCountAsync(id, moveToArchive) > 0)
        {
            RemoveRoomCacheKeys(id);

            await _messagingService.PublishAsync(new Share.PubSub.Contract.Events.RoomRemovedEvent
            {
                RoomId = id,
                RequesterId = requesterId
            });

            // CLI-4301 - add event broadcasting only if room removed event
            await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_REMOVED", clientEventRecipients,
                new MessageEndPoint(requesterId), new Share.Model.UniversalMessages.Room.RoomRemovedEvent
                {
                    RoomId = id
                });

            RoomEvents.RoomRemovedEvent(id);
        }
    }

    /// <summary>
    /// Bulk delete filtered by the two flags. The provider returns each removed room's id with its
    /// participant ids, and each room then goes through the same cancel, evict and notify steps as
    /// RemoveAsync, one at a time.
    /// </summary>
    public async Task RemoveAllRoomsAsync(bool removeAdhoc,bool removeSupport)
    {
        _logger.LogDebug("RemoveAllRoomsAsync(): Adhoc = {Adhoc}, Support request ={Sr}", removeAdhoc, removeSupport);

        var removedRooms = await _roomDataProvider.DeleteAllRoomsAsync(removeAdhoc, removeSupport);

        foreach (var (roomId, roomParticipants) in removedRooms)
        {
            RemoveRoomTokenCacheAndCancelSource(roomId);
            RemoveRoomCacheKeys(roomId);

            await _messagingService.PublishAsync(new Share.PubSub.Contract.Events.RoomRemovedEvent
            {
                RoomId = roomId
            });

            await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_REMOVED", roomParticipants,
                new Share.Model.UniversalMessages.Room.RoomRemovedEvent
                {
                    RoomId = roomId
                });

            RoomEvents.RoomRemovedEvent(roomId);
        }
    }

    /// <summary>
    /// Sets the support channel on the affected rooms in the database and publishes their ids.
    /// NotifyRoomSupportChannelChanged patches cached rows when it handles such an event.
    /// </summary>
    public async Task HandleSupportChannelChanged(int supportChannel)
    {
        var roomIds = await _roomDataProvider.UpdateSupportChannel(supportChannel);

        await _messagingService.PublishAsync(new RoomSupportChannelChangedEvent
        {
            RoomIds = roomIds,
            SupportChannel = supportChannel
        });
    }

    /// <summary>
    /// Adds the user to the room if absent, then publishes a joined event with the room's profile
    /// configuration. Throws InvalidOperationException if the endpoint has no user id or the room
    /// does not exist.
    /// </summary>
    public async Task JoinAsync(Guid id, MessageEndPoint endpoint, bool isTransfer = false)
    {
        // This pattern matches a null endpoint as well as one whose UserId is null.
        if (endpoint is not { UserId: not null })
        {
            throw new InvalidOperationException("Endpoint requires to be set with user Id");
        }

        var room = await GetRoomAsync(id);

        if (room == null)
        {
            throw new InvalidOperationException("Attempted to join a non existing room");
        }

        var userId = endpoint.UserId!.Value;

        // Retrieve the current list of room participants from the db
        var participants = await GetRoomParticipants(id);

        // Add user to the room if not already added
        if (!participants.Any(p => p == endpoint.UserId))
        {
            // isTransfer is forwarded so the added event marks a transfer join.
            // AddParticipantsAsync returns quietly when nothing is inserted, and the joined event
            // below is published either way.
            await AddParticipantsAsync(id, new List<RoomParticipant>
            {
                new()
                {
                    UserId = userId
                }
            }, isTransfer, endpoint.UserId);
        }

        // Notify information service of the user joined and send him the configurations
        var evt = new RoomParticipantJoinedEvent
        {
            RoomId = id,
            UserId = userId,
            ConnectionId = endpoint.ConnectionId!,
            Configurations = new RoomConfigurations
            {
                CallProfileId = room.CallProfileId,
                ChatProfileId = room.ChatProfileId,
                RoomProfileId = room.RoomProfileId
            }
        };
        // Published to the local server only. This does not complete
        // WaitingToParticipantJoinAsync, which listens only for events passed to NotifyUserJoined.
        await _messagingService.PublishToLocalServerAsync(evt);
        RoomEvents.ParticipantJoinedEvent(id, userId);
    }

    /// <summary>
    /// Feeds the join subject. Each pending wait whose filter matches this user and room receives
    /// the event; an event with no matching waiter is dropped.
    /// </summary>
    public void NotifyUserJoined(ParticipantJoinedEvent participantJoinedEvent)
    {
        _logger.LogInformation("User {UserId} joined room {RoomId}", participantJoinedEvent.UserId,
            participantJoinedEvent.RoomId);
        _participantJoinedSubject.OnNext(participantJoinedEvent);
    }

    /// <summary>
    /// Evicts the room row and participant list and deletes the per-room lock entries for the
    /// removed room.
    /// </summary>
    public void NotifyRoomRemoved(Share.PubSub.Contract.Events.RoomRemovedEvent roomRemovedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomRemovedEvent);
        RemoveRoomCacheKeys(roomRemovedEvent.RoomId);
    }

    /// <summary>
    /// Evicts the cached list instead of editing it, so the next read reloads it from the database.
    /// </summary>
    public void NotifyParticipantsAdded(Share.PubSub.Contract.Events.RoomParticipantAddedEvent roomParticipantAddedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomParticipantAddedEvent);
        _memoryCache.Remove(RoomParticipantsCacheKeyPrefix + roomParticipantAddedEvent.RoomId);
    }

    public void NotifyParticipantsRemoved(RoomParticipantsRemovedEvent roomParticipantRemovedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomParticipantRemovedEvent);
        _memoryCache.Remove(RoomParticipantsCacheKeyPrefix + roomParticipantRemovedEvent.RoomId);
    }

    /// <summary>
    /// Changes cached RoomData objects in place. Rooms that are not cached are skipped and will
    /// load the new channel from the database.
    /// </summary>
    public void NotifyRoomSupportChannelChanged(RoomSupportChannelChangedEvent roomSupportChannelChangedEvent)
    {
        ArgumentNullException.ThrowIfNull(roomSupportChannelChangedEvent);
        ArgumentNullException.ThrowIfNull(roomSupportChannelChangedEvent.RoomIds);

        foreach (var id in roomSupportChannelChangedEvent.RoomIds)
        {
            var room = _memoryCache.GetValue<RoomData>(RoomCacheKeyPrefix + id);
            if (room != null) room.SupportChannel = roomSupportChannelChangedEvent.SupportChannel;
        }
    }

    /// <summary>
    /// Returns quietly if the room is missing or the insert reports zero rows. Otherwise it marks
    /// activity and notifies services and all participants, the new ones included.
    /// </summary>
    public async Task AddParticipantsAsync(Guid id, IList<RoomParticipant> participants, bool isTransfer = false, Guid? requesterId = null)
    {
        // Ensure the room exist in Db
        var room = await GetRoomAsync(id);

        if (room == null)
        {
            return;
        }

        (bool added, IEnumerable<Guid> participantsAdded) = await InsertParticipantsToDbAndRaiseEventsAsync(id, participants);
        if (!added) return;

        await UpdateActivityTime(id);

        // participantsAdded is the merged list, so the contract holds every current member and the
        // peer event reaches all of them.
        var roomContract = RoomDataConverter.ToContract(room, participantsAdded);
        await NotifyRoomParticipantAddedAsync(roomContract, participants, true, isTransfer, requesterId);
    }

    /// <summary>
    /// Adds one participant and waits for them to join. On timeout the participant is removed again
    /// and TimeoutException is thrown. On success a second added event goes to peers only, because
    /// notifyServices is false.
    /// </summary>
    public async Task AddParticipantWithTimeout(Guid id, RoomParticipant participant, TimeSpan waitJoinTimeout, Guid? requesterId = null)
    {
        // Ensure the room exist in Db
        var room = await GetRoomAsync(id);

        if (room == null)
        {
            return;
        }

        var addedParticipants = new List<RoomParticipant> { participant };

        (bool added, IEnumerable<Guid> participantsAdded) = await InsertParticipantsToDbAndRaiseEventsAsync(id, addedParticipants);
        if (!added) return;

        // preprocess and pre-calculate parameters for async blocks
        var roomContract = RoomDataConverter.ToContract(room, participantsAdded);
        // The wait starts before the first notification is sent, so a join prompted by that
        // notification is caught.
        var waitTask = ((Task)WaitingToParticipantJoinAsync(room.Id, addedParticipants)).WithTimeout(waitJoinTimeout);

        // notify interested parties and wait for the participant to join in parallel
        await Task.WhenAll(new List<Task>
        {
            NotifyRoomParticipantAddedAsync(roomContract, addedParticipants, true, false, requesterId),
            waitTask
        });

        // Result does not block here, because WhenAll has already finished.
        if (waitTask is not null && !waitTask.Result)
        {
            // No requester id is passed, so the rollback is announced as coming from the server
            // endpoint. If the room would then lack participants, the whole room is removed.
            await RemoveParticipantsAsync(room.Id, new List<Guid> { participant.UserId });
            throw new TimeoutException($"Room# {room.Id}: Participants failed to join to room");
        }

        await UpdateActivityTime(id);

        // Notify interested parties that the request has been completed
        await NotifyRoomParticipantAddedAsync(roomContract, addedParticipants, false, false, requesterId);
    }

    /// <summary>
    /// Removes participants from one room under that room's lock. If the room would be left lacking
    /// participants it is removed; otherwise the rows are deleted and the change is announced.
    /// </summary>
    public async Task RemoveParticipantsAsync(Guid id, IList<Guid> participants, Guid? requesterId = null, bool isTransfer = false)
    {
        var room = await GetRoomAsync(id);

        if (room is null)
        {
            return;
        }

        // When the requester is among those leaving, cleanup is disabled, so peers of an emptied
        // room receive only ROOM_REMOVED. Otherwise they first receive ROOM_PARTICIPANT_REMOVED
        // and then ROOM_REMOVED.
        var isRequesterLeaving = requesterId.HasValue && participants.Any(p => p == requesterId);

        // The lock key comes from GetRoomTokenKey, so two removals from the same room run one
        // after the other and each sees the other's database changes.
        await _asyncLock.GetOrCreateLock(GetRoomTokenKey(id)).LockAsync(async () =>
        {
            var emptyRoom = await RemoveRoomIfRequired(room, participants, !isRequesterLeaving, requesterId);

            if (emptyRoom)
            {
                await RemoveAsync(id, true, requesterId);
            }
            else
            {
                // Reached only when the check reports None, meaning the room keeps enough
                // participants.
                await HandlerRoomsParticipantsChangeAsync(room, participants, requesterId, isTransfer);
            }
        });
    }

    // For newly signedout/disconnected participants
    public async Task RemoveParticipantsAsync(IList<Guid> participants)
    {
        // Groups signed-out users by room, so each room is checked and updated once with all of
        // its leaving users. For example, users u1 and u2 who are both in room R give R -> [u1,
        // u2].
        if (participants == null || participants.Count == 0)
        {
            return;
        }

        var roomsWithParticipants = new Dictionary<Guid, (RoomData, List<Guid>)>();

        foreach (var pid in participants)
        {
            // Each user's rooms are read from the database, not from the cache.
            var rooms = await GetByParticipantAsync(pid);

            if (rooms != null)
            {
                foreach (var room in rooms)
                {
                    if (roomsWithParticipants.TryGetValue(room.Id, out var roomWithParticipants))
                    {
                        roomWithParticipants.Item2.Add(pid);
                    }
                    else
                    {
                        // The tuple is a value copy, but its list is a shared reference, so Adds
                        // made later through TryGetValue's copy reach the stored entry.
                        roomWithParticipants = (null, new List<Guid> { pid });
                        roomsWithParticipants.Add(room.Id, (RoomDataConverter.ToDataModel(room), roomWithParticipants.Item2));
                    }
                }
            }
        }

        var roomsToRemove = new List<Guid>();
        foreach (var roomWithParticipants in roomsWithParticipants)
        {
            // Cleanup is enabled, so a room lacking participants has its rows deleted and the
            // change announced before the room itself is removed.
            if (await RemoveRoomIfRequired(roomWithParticipants.Value.Item1, roomWithParticipants.Value.Item2, true))
            {
                roomsToRemove.Add(roomWithParticipants.Key);
            }
        }

        var removeRoomTasks = new List<Task>();
        foreach (var roomId in roomsToRemove)
        {
            roomsWithParticipants.Remove(roomId);
            // Rooms to delete are removed in parallel and archived by default. Taking them out of
            // the map first leaves the loop below only the rooms that stay.
            removeRoomTasks.Add(RemoveAsync(roomId));
        }

        await Task.WhenAll(removeRoomTasks);

        // The remaining rooms are updated one at a time. No requester is passed, so each change is
        // announced from the server endpoint.
        foreach (var rp in roomsWithParticipants.Values)
        {
            var room = rp.Item1;
            var pids = rp.Item2;

            await HandlerRoomsParticipantsChangeAsync(room, pids);
        }
    }

    /// <summary>
    /// With immediately set, the current UTC time is written at once. Otherwise the room is only
    /// marked in the pending set that UpdateRoomsActivity flushes, so many marks before a flush
    /// produce a single write.
    /// </summary>
    public async Task UpdateActivityTime(Guid id, bool immediately = false)
    {
        if (immediately)
        {
            await _roomDataProvider.UpdateRoomActivity(id, DateTime.UtcNow);
        }
        else
        {
            // The stored bool is not read anywhere; the key alone marks the room.
            _roomActivityUpdates.AddOrUpdate(id, false, (_, _) => false);
        }
    }

    /// <summary>
    /// Drains the pending set into a single batch update.
    /// </summary>
    public async Task UpdateRoomsActivity(CancellationToken cancellationToken)
    {
        var ids = new List<Guid>();
        foreach (var kvp in _roomActivityUpdates)
        {
            // Avoid updating the same time; only one thread will see new activity time value.
            if (_roomActivityUpdates.TryRemove(kvp.Key, out _))
            {
                ids.Add(kvp.Key);
            }
        }

        // Nothing is written if no room was marked since the last flush. A room marked during the
        // loop is either taken now or kept for the next flush. If the batch write throws, the
        // drained ids are not put back.
        if (ids.Count > 0)
        {
            await _roomDataProvider.UpdateRoomsActivity(ids, cancellationToken);
        }
    }

    /// <summary>
    /// Sends the given message to the connections of the given user.
    /// </summary>
    public async Task NotifyRoomRemovedAck<T>(UnifiedMessage<T> message, Guid userId) where T : RequestBody
    {
        await _connectionManager.SendEventToPeerAsyncByUserId(message, dst: userId);
    }

    #region Private Methods

    /// <summary>
    /// Under the room's transfer lock, this reloads the room, checks that the requester owns it,
    /// makes the target the owner, joins the target as a transfer, and removes the requester as a
    /// transfer leave. Returns false and changes nothing if the room is gone or the requester is
    /// not the owner.
    /// </summary>
    private async Task<bool> TransferRoom(
        Guid roomId, MessageEndPoint requester, MessageEndPoint targetUser)
    {
        // Lock transfer process
        return await _asyncLock.GetOrCreateLock(GetTransferLockKey(roomId)).LockAsync(async () =>
        {
            var room = await GetAsync(roomId);
            var requesterId = requester.UserId.Value;
            var targetUserId = targetUser.UserId.Value;

            // only the room owner can transfer the room
            if (room == null || room.OwnerId != requesterId)
            {
                return false;
            }

            await UpdateRoomOwner(room.Id, targetUserId);

            // isTransfer is true, so the added event for the new owner is marked as a transfer.
            await JoinAsync(room.Id, targetUser, true);

            // The requester id is passed as requesterId, so peers see the requester as the sender
            // of the change. If the room would empty, it is removed without first deleting the
            // participant rows.
            await RemoveParticipantsAsync(room.Id, new List<Guid> { requesterId }, requesterId, true);

            return true;
        });
    }

    /// <summary>
    /// Publishes the pub/sub added event only when notifyServices is set, and always sends the peer
    /// event; the two run in parallel. Peers come from room.Participants, so callers pass a
    /// contract whose list already includes the new users.
    /// </summary>
    private async Task NotifyRoomParticipantAddedAsync(Common.Contracts.Room room,
        IEnumerable<RoomParticipant> addedParticipants, bool notifyServices, bool isTransfer = false,
        Guid? requesterId = null)
    {
        var tasks = new List<Task>();

        if (notifyServices)
        {
            // Notify IS of the new participants added to the room
            var evt = new Share.PubSub.Contract.Events.RoomParticipantAddedEvent
            {
                RoomId = room.Id,
                Participants = addedParticipants.Select(x => new Share.PubSub.Contract.Events.RoomParticipant
                {
                    UserId = x.UserId
                }),
                RequesterId = requesterId,
                IsTransfer = isTransfer
            };
            tasks.Add(_messagingService.PublishAsync(evt));
        }

        var roomParticipantAddedEvent = new Share.Model.UniversalMessages.Room.RoomParticipantAddedEvent
        {
            RoomId = room.Id,
            Participants = addedParticipants.Select(x => x.UserId),
            IsTransfer = isTransfer,
            RequesterId = requesterId
        };

        // Notify peers of a new user joined, includes the new and current participants
        tasks.Add(_connectionManager.SendEventToPeersAsyncByUserId("ROOM_PARTICIPANT_ADDED",
                    room.Participants.Select(p => p.UserId), roomParticipantAddedEvent));

        await Task.WhenAll(tasks);
    }

    // 1. Ensure all the participants exist otherwise return empty IEnumerable.
    // 2. Update Room's cached participants list and notify participants added.
    private async Task<(bool, IEnumerable<Guid>)> InsertParticipantsToDbAndRaiseEventsAsync(Guid id,
        IList<RoomParticipant> addedParticipants)
    {
        var participants = addedParticipants.Select(p => new RoomParticipantData
        {
            RoomId = id,
            ParticipantId = p.UserId
        });

        // Zero inserted rows returns false with an empty list and raises no events. Any positive
        // count counts as added, and events are then raised for every requested participant.
        var added = await _roomParticipantDataProvider.InsertAsync(participants) > 0;
        if (!added)
        {
            return (added, new List<Guid>());
        }

        foreach (var p in addedParticipants)
        {
            RoomEvents.ParticipantAddedEvent(id, p.UserId);
        }

        // A new list is built from the cached ids and the new ids, without duplicates, so the
        // shared cached list is never changed in place.
        var participantsAdded = (await GetRoomParticipantsFromCacheOrDbAsync(id))
            .Union(addedParticipants.Select(p => p.UserId)).ToList();

        // Written back with a fresh 50-minute expiry. For example, cached [a, b] plus new [b, c]
        // gives [a, b, c].
        await _memoryCache.SetValue(RoomParticipantsCacheKeyPrefix + id, participantsAdded, _cacheEntryDuration);

        return (added, participantsAdded);
    }

    /// <summary>
    /// Deletes the participants' rows. Only if at least one row was deleted does it mark activity,
    /// evict the participant cache, publish the removal, and tell both the remaining and the
    /// removed users.
    /// </summary>
    private async Task HandlerRoomsParticipantsChangeAsync(RoomData room,
        IList<Guid> participantsToRemove, Guid? requesterId = null, bool isTransfer = false)
    {
        // Ensure the participants are removed even is they do not exist
        var participants = participantsToRemove.Select(p => new RoomParticipantDataPk
        {
            RoomId = room.Id,
            ParticipantId = p
        });

        // Zero deleted rows means none of them were members, so removing the same users again
        // sends nothing.
        if (await _roomParticipantDataProvider.DeleteAsync(participants) == 0)
        {
            return;
        }

        foreach (var p in participantsToRemove)
        {
            RoomEvents.ParticipantRemovedEvent(room.Id, p);
        }

        await UpdateActivityTime(room.Id);

        // Remove the participant from roomParticipant cache
        _memoryCache.Remove(RoomParticipantsCacheKeyPrefix + room.Id);

        // Inform interested parties that the room participant has been removed.
        var evt = new RoomParticipantsRemovedEvent
        {
            RoomId = room.Id,
            Participants = participantsToRemove,
            RequesterId = requesterId,
            IsTransfer = isTransfer
        };

        await _messagingService.PublishAsync(evt);

        // The cache was just evicted, so this reloads the list from the database without the
        // removed users. Concatenating them back makes sure the leavers also get the event.
        var peers = await GetRoomParticipantsFromCacheOrDbAsync(room.Id);

        // Notify clients of single participant changes.
        var concatenatedPeers = peers.Concat(participantsToRemove);

        // System notification, when server notice stale clients
        var roomParticipantRemovedEvent = new RoomParticipantRemovedEvent
        {
            RoomId = room.Id,
            Participants = participantsToRemove,
            IsTransfer = isTransfer,
            RequesterId = requesterId
        };

        // The sender is the requester when one is known; otherwise it is the server endpoint,
        // which marks a system-initiated removal.
        var departure = requesterId.HasValue ? new MessageEndPoint(requesterId) : _connectionManager.ServerEndpoint;
        await _connectionManager.SendEventToPeersAsyncByUserId(
            "ROOM_PARTICIPANT_REMOVED", concatenatedPeers, departure, roomParticipantRemovedEvent);
    }

    /// <summary>
    /// Joins the other participants' display names, deduplicated by id and sorted. For example, the
    /// viewer plus "beta" and "alpha" gives "alpha, beta"; if no one else is present, the result is
    /// an empty string.
    /// </summary>
    private string GetRoomName(IEnumerable<MellerexParticipant> participants,
        Guid participantId)
    {
        var userId = participantId;

        var roomParticipants = participants
            .Where(p => p.Id != userId)
            .DistinctBy(p => p.Id)
            .Select(x => x.DisplayName)
            .OrderBy(name => name);

        return string.Join(", ", roomParticipants);
    }

    private async Task NotifyRoomHasBeenInactivated(Guid roomId, IEnumerable<Guid> userIds)
    {
        // ExpiresIn is the grace period in milliseconds, 60000 with the default of one minute.
        await _connectionManager.SendEventToPeersAsyncByUserId("ROOM_INACTIVITY",
            userIds, new RoomInactivityEvent
            {
                RoomId = roomId,
                ExpiresIn = _roomTimeoutGracePeriodMs
            });
    }

    /// <summary>
    /// Evicts both cache entries and deletes both lock entries for the room. Pending grace-period
    /// tokens are left untouched.
    /// </summary>
    private void RemoveRoomCacheKeys(Guid id)
    {
        _memoryCache.Remove(RoomCacheKeyPrefix + id);
        _memoryCache.Remove(RoomParticipantsCacheKeyPrefix + id);
        _asyncLock.Delete(GetTransferLockKey(id));
        _asyncLock.Delete(GetRoomTokenKey(id));
    }

    /// <summary>
    /// Returns the cached room row or loads it from the database; when no row exists, the factory
    /// returns null. Load errors are logged and rethrown.
    /// </summary>
    private async Task<RoomData> GetRoomAsync(Guid roomId)
    {
        string key = $"{RoomCacheKeyPrefix}{roomId}";

        return await _memoryCache.GetOrCreateAsync(key, async entry =>
        {
            try
            {
                entry.AbsoluteExpirationRelativeToNow = _cacheEntryDuration;

                return (await _roomDataProvider.GetRoomByRoomId(roomId))?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error fetching room by room ID {RoomId}", roomId);
                throw;
            }
        });
    }

    /// <summary>
    /// The returned list may be the cached instance itself, so callers build new lists rather than
    /// adding to this one. Load errors are logged and rethrown.
    /// </summary>
    private async Task<List<Guid>> GetRoomParticipantsFromCacheOrDbAsync(Guid roomId)
    {
        string key = $"{RoomParticipantsCacheKeyPrefix}{roomId}";

        return await _memoryCache.GetOrCreateAsync(key, async entry =>
        {
            try
            {
                entry.AbsoluteExpirationRelativeToNow = _cacheEntryDuration;
                return await _roomParticipantDataProvider.GetByRoomIdAsync(roomId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error fetching room participants by room ID {RoomId}", roomId);
                throw;
            }
        });
    }

    /// <summary>
    /// Name of the per-room lock held while participants are removed.
    /// </summary>
    private static string GetRoomTokenKey(Guid id)
    {
        return ParticipantRemoveKeyPrefix + id;
    }

    /// <summary>
    /// Name of the per-room lock held during an ownership transfer.
    /// </summary>
    private static string GetTransferLockKey(Guid id)
    {
        return TransferKeyPrefix + id;
    }

    /// <summary>
    /// Starts the removal grace period of a room and waits until it has elapsed.
    /// </summary>
    /// <param name="id">Room id</param>
    /// <returns>True if the grace period elapsed without being cancelled</returns>
    private async Task<bool> WaitForRoomRemovalGracePeriod(Guid id)
    {
        try
        {
            using var cts = new CancellationTokenSource();
            // TryAdd lets only the first caller for a room own the wait. A concurrent second
            // caller returns false at once, so at most one delete attempt follows each grace
            // period.
            if (!_roomRemovalTokens.TryAdd(id, cts))
            {
                // Grace period already started
                return false;
            }

            // RemoveRoomTokenCacheAndCancelSource cancels this token, which raises
            // OperationCanceledException into the catch below.
            await Task.Delay(_roomTimeoutGracePeriodMs, cts.Token);
            // Remove token if exists
            _roomRemovalTokens.TryRemove(id, out _);
            return true;
        }
        catch (OperationCanceledException)
        {
            // On cancellation the canceller has already removed the token from the dictionary.
            return false;
        }
    }

    /// <summary>
    /// Takes a pending grace-period source out of the dictionary and cancels it; without a pending
    /// wait nothing happens. Exceptions from Cancel, such as ObjectDisposedException for a source
    /// disposed after its wait ended, are ignored.
    /// </summary>
    private void RemoveRoomTokenCacheAndCancelSource(Guid id)
    {
        if (!_roomRemovalTokens.TryRemove(id, out var source))
        {
            return;
        }

        try
        {
            source.Cancel();
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Checks whether a room has to be removed when the given participants leave it.
    /// </summary>
    /// <param name="room">Room to check</param>
    /// <param name="participantsToRemove">Participants to remove</param>
    /// <param name="cleanParticipantsOnLackOfParticipants">Whether to remove the participants when the room lacks participants</param>
    /// <param name="requesterId">Id of the user who requested the removal</param>
    /// <returns>True if the room has to be removed</returns>
    private async Task<bool> RemoveRoomIfRequired(RoomData room,
        IList<Guid> participantsToRemove, bool cleanParticipantsOnLackOfParticipants = false, Guid? requesterId = null)
    {
        try
        {
            // The provider derives the status from the room id and the leaving ids, and any status
            // other than None means the room should go. On LackOfParticipants with cleanup
            // enabled, the rows are deleted and announced first, so peers see the leave before the
            // room removal.
            var status = await _roomDataProvider.OnRemovingParticipants(room.Id, participantsToRemove);

            if (status == ParticipantRemovalCheckStatus.LackOfParticipants && cleanParticipantsOnLackOfParticipants)
            {
                await HandlerRoomsParticipantsChangeAsync(room, participantsToRemove, requesterId);
            }

            return status != ParticipantRemovalCheckStatus.None;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error on room shall be removed");
            throw;
        }
    }

    private Task<IList<ParticipantJoinedEvent>> WaitingToParticipantJoinAsync(Guid roomId, IEnumerable<RoomParticipant> participants)
    {
        // Builds one filtered stream per participant. CombineLatest emits only after every stream
        // has produced a value, and Take(1) ends it at that first emission. For users u1 and u2, a
        // join by u1 alone keeps the task pending, and a later join by u2 completes it.
        var joinedEvents = participants.Select(p =>
        {
            // Runs once per participant when CombineLatest enumerates this lazy sequence on
            // subscription, and ToTask subscribes immediately.
            RoomServiceLog.LogWaitingParticipantToJoin(_logger, p.UserId, roomId);
            return _participantJoinedSubject.Where(evt => evt.UserId == p.UserId && evt.RoomId == roomId);
        });

        return Observable
                .CombineLatest(joinedEvents)
                .Take(1)
                .ToTask();
    }
    #endregion
}
