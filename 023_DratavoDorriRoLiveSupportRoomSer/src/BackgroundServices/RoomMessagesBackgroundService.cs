/*
 * Hosts the room-related request handlers of the service: at start it subscribes to twelve
 * internal message streams and keeps every subscription in one composite that is disposed on stop.
 * Each stream is first passed through Authorize on the message's connection, with OnUnauthorized
 * as the rejection path, and two streams also pass through IsAllowed("ChatCore"). Each handler
 * runs concurrently inside SafeOperation.ExecuteSafeAsync, with OnError supplied as the failure
 * callback. Handlers validate the body, load the room through IRoomService, check ownership or
 * membership, call the service and then reply on the same connection, or push events to peers
 * through IConnectionManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;
using UnifiedMessageExceptionMessage = Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.ExceptionMessage;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices;

/// <summary>
/// Runs as a hosted background service whose work happens entirely in message callbacks, not in a
/// loop inside ExecuteAsync.
/// </summary>
public class RoomMessagesBackgroundService : BackgroundService
{
    /// <summary>
    /// Holds the subscriptions added by the twelve Start methods, so one Dispose call in StopAsync
    /// tears them all down.
    /// </summary>
    protected readonly CompositeDisposable Subscriptions;
    private const string LogSource = "RoomMessagesBackgroundService";

    private readonly ILogger<RoomMessagesBackgroundService> logger;
    private readonly IInternalMessagesService internalMessagesService;
    private readonly IRoomService service;
    private readonly IParticipantService participantService;
    private readonly IConnectionManager connectionManager;
    private readonly IRoomSettingsService roomSettingsService;

    public RoomMessagesBackgroundService(
        ILogger<RoomMessagesBackgroundService> logger,
        IInternalMessagesService internalMessagesService,
        IRoomService service,
        IParticipantService participantService,
        IConnectionManager connectionManager,
        IRoomSettingsService roomSettingsService)
    {
        this.logger = logger;
        this.roomSettingsService = roomSettingsService;
        Subscriptions = new CompositeDisposable();
        this.internalMessagesService = internalMessagesService;
        this.service = service;
        this.participantService = participantService;
        this.connectionManager = connectionManager;
    }

    /// <summary>
    /// Registers all subscriptions synchronously and returns a completed task at once; handling
    /// continues in the callbacks until StopAsync disposes them.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
       RoomMessagesBackgroundServiceLog.LogStartListeningForRoomMessages(logger, LogLevel.Information);

        this.StartRoomGetAllSubscription();
        this.StartRoomGetByIdSubscription();
        this.StartRoomGetOrCreateSubscription();
        this.StartRoomTransferRequestSubscription();
        this.StartJoinRoomSubscription();
        this.StartUpdateRoomActivitySubscription();
        this.StartRoomAddParticipantSubscription();
        this.StartRoomRemoveParticipantSubscription();
        this.StartDeleteRoomSubscription();
        this.StartRoomLeaveRequestSubscription();
        this.StartRoomOwnerUpdateSubscription();
        this.StartRoomTransferCancelSubscription();
        return Task.CompletedTask;
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        RoomMessagesBackgroundServiceLog.LogStopListeningForRoomMessages(logger, LogLevel.Information);
        // Disposing the composite disposes every subscription it holds, which stops new messages
        // from reaching the handlers before the base stop logic runs.
        Subscriptions.Dispose();
        return base.StopAsync(cancellationToken);
    }

    private void StartRoomGetAllSubscription()
    {
        // Subscribes by the literal message type "ROOM_GET_ALL" rather than a typed body, because
        // the request carries no content and is read as a ContentLessMessage.
        Subscriptions.Add(
            this.internalMessagesService.On("ROOM_GET_ALL")
                .Authorize(_ => _.Connection, this.OnUnauthorized<ContentLessMessage>)
                .SubscribeAsyncConcurrent(ContentLessMsg => SafeOperation.ExecuteSafeAsync(ContentLessMsg, this.OnRoomGetAllReq, this.OnError<ContentLessMessage>)));
    }
    
    private void StartRoomGetByIdSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomGetByIdRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomGetByIdRequest>)
                .SubscribeAsyncConcurrent(RoomGetByIdReq => SafeOperation.ExecuteSafeAsync(RoomGetByIdReq, this.OnRoomGetByIdReq, this.OnError<RoomGetByIdRequest>)));
    }

    private void StartRoomGetOrCreateSubscription()
    {
        // Besides connection authorization, this stream is filtered by IsAllowed with "ChatCore",
        // which the read-only and membership streams do not use.
        Subscriptions.Add(
            this.internalMessagesService.On<RoomGetOrCreateRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomGetOrCreateRequest>)
                .IsAllowed("ChatCore")
                .SubscribeAsyncConcurrent(RoomGetOrCreateReq => SafeOperation.ExecuteSafeAsync(RoomGetOrCreateReq, this.OnRoomGetOrCreateReq, this.OnError<RoomGetOrCreateRequest>)));
    }

    private void StartRoomTransferRequestSubscription()
    {
        // Gated the same way as get-or-create: connection authorization first, then IsAllowed with
        // "ChatCore", before the transfer handler runs.
        Subscriptions.Add(
            this.internalMessagesService.On<RoomTransferRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomTransferRequest>)
                .IsAllowed("ChatCore")
                .SubscribeAsyncConcurrent(RoomTransferReq => SafeOperation.ExecuteSafeAsync(RoomTransferReq, this.OnRoomTransferReq, this.OnError<RoomTransferRequest>)));
    }
    
    private void StartJoinRoomSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomJoinRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomJoinRequest>)
                .SubscribeAsyncConcurrent(RoomJoinReq => SafeOperation.ExecuteSafeAsync(RoomJoinReq, this.OnJoinRoomRequest, this.OnError<RoomJoinRequest>)));
    }
    
    private void StartUpdateRoomActivitySubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomUpdateActivityRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomUpdateActivityRequest>)
                .SubscribeAsyncConcurrent(RoomUpdateActivityReq => SafeOperation.ExecuteSafeAsync(RoomUpdateActivityReq, this.OnUpdateActivityRoomRequest, this.OnError<RoomUpdateActivityRequest>)));
    }

    private void StartRoomAddParticipantSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomAddParticipantsRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomAddParticipantsRequest>)
                .SubscribeAsyncConcurrent(RoomAddParticipantsReq => SafeOperation.ExecuteSafeAsync(RoomAddParticipantsReq, this.OnAddParticipantsRequest, this.OnError<RoomAddParticipantsRequest>)));
    }

    private void StartRoomRemoveParticipantSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomRemoveParticipantRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomRemoveParticipantRequest>)
                .SubscribeAsyncConcurrent(RoomRemoveParticipantsReq => SafeOperation.ExecuteSafeAsync(RoomRemoveParticipantsReq, this.OnRemoveParticipantsRequest, this.OnError<RoomRemoveParticipantRequest>)));
    }

    private void StartDeleteRoomSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomDeleteRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomDeleteRequest>)
                .SubscribeAsyncConcurrent(RoomDeleteReq => SafeOperation.ExecuteSafeAsync(RoomDeleteReq, this.OnRoomDeleteReq, this.OnError<RoomDeleteRequest>)));
    }
    
    /// <summary>
    /// RoomLeave Subscription
    /// </summary>
    private void StartRoomLeaveRequestSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomLeaveRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomLeaveRequest>)
                .SubscribeAsyncConcurrent(RoomLeaveReq => SafeOperation.ExecuteSafeAsync(RoomLeaveReq, this.OnRoomLeaveReq, this.OnError<RoomLeaveRequest>)));
    }
    
    private void StartRoomOwnerUpdateSubscription()
    {
        Subscriptions.Add(
            this.internalMessagesService.On<RoomOwnerUpdateRequest>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomOwnerUpdateRequest>)
                .SubscribeAsyncConcurrent(RoomOwnerUpdateReq => SafeOperation.ExecuteSafeAsync(RoomOwnerUpdateReq, this.OnRoomOwnerUpdateReq, this.OnError<RoomOwnerUpdateRequest>)));
    }
    
    private void StartRoomTransferCancelSubscription()
    {
        // The transfer cancel message is not answered; its handler only forwards it to the
        // destination user.
        Subscriptions.Add(
            this.internalMessagesService.On<RoomTransferCancelMessage>()
                .Authorize(_ => _.Connection, this.OnUnauthorized<RoomTransferCancelMessage>)
                .SubscribeAsyncConcurrent(RoomTransferCancelReq => SafeOperation.ExecuteSafeAsync(RoomTransferCancelReq, this.OnRoomTransferCancelReq, this.OnError<RoomTransferCancelMessage>)));
    }

    /// <summary>
    /// Removes the caller from a room; the caller is both the participant removed and the
    /// requester, so no owner check is needed.
    /// </summary>
    private async Task OnRoomLeaveReq(ConnectionMessage<RoomLeaveRequest> request)
    {
        var userId = request.Connection.UserId.Value;
        var room = await this.service.GetAsync(request.Message.Body.RoomId);
        
        // Covers a missing room, a room with no participant list and a room the caller is not in;
        // all three get a 404 before anything is changed.
        if (room?.Participants == null || !room.Participants.Any(x => x.UserId == userId))
        {
            await request.Connection.ReplyError(request.Message, 404);
            return;
        }

        await service.RemoveParticipantsAsync(
            id: room.Id,
            participants: new List<Guid> {userId},
            requesterId: userId);

        // Replies to the original message with an empty body to acknowledge the leave.
        await request.Connection.Reply(request.Message.OriginalMessage, (MellerexMessage)null);
    }
    
    /// <summary>
    /// Hands room ownership to another member, allowed only for the current owner.
    /// </summary>
    private async Task OnRoomOwnerUpdateReq(ConnectionMessage<RoomOwnerUpdateRequest> request)
    {
        var message = request.Message.Body;
        var room = await this.service.GetAsync(message.RoomId);

        if (room == null)
        {
            await request.Connection.ReplyNotFound(request.Message);
            return;
        }

        // Ownership is compared against the message source's user id; a mismatch yields an
        // unauthorized reply and leaves the room unchanged.
        if (room.OwnerId != request.Message.Src.UserId)
        {
            await request.Connection.ReplyUnauthorized(request.Message);
            return;
        }

        // The new owner must already be a participant; for example, naming a user outside the room
        // gets a bad request with "User is not part of room".
        if (!room.Participants.Any(p => p.UserId == message.UserId))
        {
            await request.Connection.ReplyBadRequest(request.Message, new UnifiedMessageExceptionMessage("User is not part of room"));
            return;
        }

        await this.service
            .UpdateRoomOwner(
                roomId: room.Id,
                userId: message.UserId,
                requesterId: request.Connection.UserId);

        await request.Connection.Reply(request.Message.OriginalMessage, (ContentLessMessage)null);
    }

    /// <summary>
    /// Deletes a room on behalf of its owner, checking in order: room id present, room exists,
    /// caller is the owner.
    /// </summary>
    private async Task OnRoomDeleteReq(ConnectionMessage<RoomDeleteRequest> request)
    {
        var roomId = request.Message?.Body?.RoomId;
        var userId = request?.Connection?.UserId.Value;

        // A missing room id and an unknown room both answer 400, not 404.
        if (roomId == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        var room = await this.service.GetAsync(roomId.Value);
        if (room == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        // A connection without a user id is treated as not the owner and gets a forbidden reply
        // with no detail body.
        if (userId == null || room.OwnerId != userId)
        {
            await request.Connection.ReplyForbidden(request.Message, (UnauthorizedMessage)null);
            return;
        }

        await this.service.RemoveAsync(id: roomId.Value, requesterId: userId);
        await request.Connection.Reply(request.Message.OriginalMessage, (MellerexMessage)null);
    }
    
    /// <summary>
    /// Lists the rooms the calling user participates in, using the extended lookup, and maps each
    /// to a room contract.
    /// </summary>
    private async Task OnRoomGetAllReq(ConnectionMessage<ContentLessMessage> request)
    {
        var userId = request.Connection.UserId.Value;
        // The Select is deferred, so the mapping to contracts runs when the response's Rooms
        // sequence is enumerated, not here.
        var rooms = (await this.service.GetByParticipantExtendedAsync(userId)).Select(r => r.ToRoomContract());
        
        var response = new RoomGetAllResponse
        {
            Rooms = rooms
        };
        
        await request.Connection.Reply(request.Message, response);
    }

    /// <summary>
    /// Fetches one room by id; a request without a room id is still answered, with a response whose
    /// Room is null.
    /// </summary>
    private async Task OnRoomGetByIdReq(ConnectionMessage<RoomGetByIdRequest> request)
    {
        RoomContract room = null;
        var roomId = request?.Message?.Body?.RoomId;
        
        if (roomId.HasValue)
        {
            room = (await service.GetAsync(roomId.Value)).ToRoomContract();
        }

        var response = new RoomGetByIdResponse()
        {
            Room = room
        };

        await request.Connection.Reply(request.Message, response);
    }

    /// <summary>
    /// Returns the caller's one-to-one Standard room with the given participant, creating it when
    /// none exists.
    /// </summary>
    private async Task OnRoomGetOrCreateReq(ConnectionMessage<RoomGetOrCreateRequest> request)
    {
        var userId = request.Connection.UserId.Value;
        var targetParticipant = request.Message.Body.ParticipantId;

        // Matches only Standard rooms with exactly two participants, one being the target.
        // Example: caller A asks for B; a Standard room {A, B} is returned, while a room {A, B, C}
        // or a room {A, B} of another type is skipped.
        var result = (await this.service.GetByParticipantAsync(userId))
        .FirstOrDefault(x => x.RoomType == RoomType.Standard
                            && x.Participants.Count == 2
                            && x.Participants.Any(p => p.UserId == targetParticipant));

        // Only the create path needs the "ChatAdhoc" access check; returning an existing room does
        // not.
        if (result == null)
        {
            result = await this.CreateRoomFromRequest(request);
        }

        // A null result means CreateRoomFromRequest has already sent a forbidden or bad-request
        // reply, so nothing more is sent here.
        if (result != null)
        {
            RoomContract room = result.ToRoomContract();
            await request.Connection.Reply(request.Message, new RoomGetOrCreateResponse
            {
                Room = room
            });
        }
    }

    /// <summary>
    /// Creates a two-person Standard room for get-or-create; on any rejection it replies itself and
    /// returns null, so callers must not reply again.
    /// </summary>
    private async Task<Room> CreateRoomFromRequest(ConnectionMessage<RoomGetOrCreateRequest> request)
    {
        var connection = request.Connection;
        // Access is checked against the "ChatAdhoc" endpoint; the forbidden reply carries the
        // permission and feature-enabled flags so the client can tell which one failed.
        var access = await connection.CheckAccess("ChatAdhoc");

        if (!access.HasAccess)
        {
            await request.Connection.ReplyForbidden(request.Message, new UnauthorizedMessage
            {
                HasPermission = access.HasPermission,
                IsFeatureEnabled = access.IsFeatureEnabled
            });
            return null;
        }

        var participantId = request.Message.Body.ParticipantId;
        var participant = await this.participantService.FindByIdAsync(participantId);

        if (participant == null)
        {
            await connection.ReplyBadRequest(request.Message, new UnifiedMessageExceptionMessage("Participant does not exist"));
            return null;
        }

        // Participants of type Device cannot be added to a Standard room and get a bad request.
        if (participant.Type == ParticipantType.Device)
        {
            await connection.ReplyBadRequest(request.Message, new UnifiedMessageExceptionMessage("Standard room only allowed for User"));
            return null;
        }

        var userId = connection.UserId.Value;
        // The caller becomes the owner and is listed as a participant next to the requested one.
        return await this.service.CreateAsync(new Room
        {
            OwnerId = userId,
            RoomType = RoomType.Standard,
            Participants = new List<RoomParticipant>
            {
                new RoomParticipant { UserId = userId },
                new RoomParticipant { UserId = participantId }
            }
        });
    }

    /// <summary>
    /// Joins the caller to a room, passing the message source endpoint to the service rather than
    /// just a user id.
    /// </summary>
    private async Task OnJoinRoomRequest(ConnectionMessage<RoomJoinRequest> request)
    {
        var message = request.Message?.Body?.RoomId;
        if (message == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        await this.service.JoinAsync(
            id: message.Value,
            callerEndpoint: request.Message.Src);

        await request.Connection.Reply(request.Message.OriginalMessage, (MellerexMessage)null);
    }

    /// <summary>
    /// Records activity on a room, acknowledges the caller, then tells the other participants that
    /// the room changed.
    /// </summary>
    private async Task OnUpdateActivityRoomRequest(ConnectionMessage<RoomUpdateActivityRequest> request)
    {
        var roomId = request.Message?.Body?.RoomId;
        if (roomId == null)
        {
            await request.Connection.ReplyBadRequest(request.Message, new UnifiedMessageExceptionMessage(nameof(roomId) + " is required"));
            return;
        }

        // The reply is sent before peers are notified, so the caller's acknowledgement does not
        // wait on the participant lookup or the broadcast.
        await this.service.UpdateActivityTime(roomId.Value);
        await request.Connection.Reply(request.Message, (ContentLessMessage)null);

        var participantsIds = await this.service.GetRoomParticipants(roomId.Value);
        // The requesting connection's id is excluded, so the sender's own connection does not
        // receive the room-updated event it caused.
        await NotifyRoomActivityChanged(participantsIds, request.Message.Src, roomId.Value, request.Connection.ConnectionId);
    }

    /// <summary>
    /// Adds participants to a room after checking room existence, caller membership, endpoint
    /// access and the participant limit, in that order.
    /// </summary>
    private async Task OnAddParticipantsRequest(ConnectionMessage<RoomAddParticipantsRequest> request)
    {
        string endPointType;
        var roomId = request?.Message?.Body?.RoomId;
        var participants = request?.Message?.Body?.Participants;
        var existingroom = default(Room);

        if (roomId == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }
        else
        {
            existingroom = await this.service.GetAsync(roomId.Value);
        }

        // A missing room answers 400; a caller who is neither owner nor participant gets
        // forbidden; only a member may reach the access check.
        if (existingroom == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
        }
        else if (existingroom.OwnerId != request.Connection.UserId && !existingroom.Participants.Any(p => p.UserId == request.Connection.UserId))
        {
            await request.Connection.ReplyForbidden(request.Message);
        }
        else
        {
            // The access endpoint depends on the room: support-request rooms are checked against
            // "SupportRequest", every other type against "ChatAdhoc".
            endPointType = existingroom.RoomType == RoomType.SupportRequest ? 
                              "SupportRequest" : 
                              "ChatAdhoc";
            
            var result = await request.Connection.CheckAccess(endPointType);

            if (!result.HasAccess)
            {
                await request.Connection.ReplyForbidden(request.Message, new UnauthorizedMessage
                {
                    HasPermission = result.HasPermission,
                    IsFeatureEnabled = result.IsFeatureEnabled
                });
                return;
            }

            // Settings are read on every request, so a change to the participant limit applies to
            // the next add without restarting.
            var roomSettings = await this.roomSettingsService.GetSettings(CancellationToken.None);
            // Rejects a room already at the limit and any add that would pass it. Example: limit
            // 10 and 8 participants; adding 3 gives 11 > 10 and answers 403, while adding 2 gives
            // 10 and is accepted. A null participant list counts as zero.
            if (existingroom.Participants.Count >= roomSettings.ParticipantLimitPerRoom
                || existingroom.Participants.Count + (participants?.Count() ?? 0) > roomSettings.ParticipantLimitPerRoom)
            {
                // The 403 carries the room id, current count and limit so the client can explain
                // the refusal.
                await request.Connection.ReplyError(request.Message, 403,
                    new RoomParticipantLimitExceeded
                    {
                        RoomId = existingroom.Id,
                        CurrentParticipantCount = existingroom.Participants.Count,
                        ParticipantLimitPerRoom = roomSettings.ParticipantLimitPerRoom
                    });
            }
            else
            {
                // Request participant entries are turned into room participants by
                // RoomDataConverter before the service adds them.
                var listParticipants = RoomDataConverter.ToParticipants(participants);
                await this.service.AddParticipantsAsync(
                    id: roomId.Value,
                    participants: listParticipants,
                    requesterId: request.Connection.UserId);

                await request.Connection.Reply(request.Message.OriginalMessage, (MellerexMessage)null);
            }
        }
    }

    /// <summary>
    /// Removes one participant from a room; only the room owner may do this.
    /// </summary>
    private async Task OnRemoveParticipantsRequest(ConnectionMessage<RoomRemoveParticipantRequest> request)
    {
        var roomId = request?.Message?.Body?.RoomId;
        var userId = request.Connection.UserId.Value;
        var participantId = request?.Message?.Body?.ParticipantId;

        // Either id missing answers 400 before the room is loaded.
        if (roomId == null || participantId == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        var room = await this.service.GetAsync(roomId.Value);
        if (room == null)
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        if (room.OwnerId != userId)
        {
            await request.Connection.ReplyForbidden(request.Message, (UnauthorizedMessage)null);
            return;
        }

        // A participant not in the room answers 400; this also holds for a room with no
        // participants, since All is true on an empty list.
        if (room.Participants.All(x => x.UserId != participantId))
        {
            await request.Connection.ReplyError(request.Message, 400);
            return;
        }

        // The owner is passed as requester; the final argument is false, unlike the leave path,
        // which uses the call with named arguments.
        await this.service.RemoveParticipantsAsync(roomId.Value, new List<Guid> { participantId.Value }, userId, false);
        await request.Connection.Reply(request.Message.OriginalMessage, (MellerexMessage)null);
    }

    /// <summary>
    /// Transfers a room for its owner and replies with whatever response the service builds.
    /// </summary>
    private async Task OnRoomTransferReq(ConnectionMessage<RoomTransferRequest> request)
    {
        var room = await this.service.GetAsync(request.Message.Body.RoomId);
        if (room == null)
        {
            await request.Connection.ReplyNotFound(request.Message);
        }
        else if (room.OwnerId != request.Connection.UserId)
        {
            await request.Connection.ReplyUnauthorized(request.Message);
        }
        else
        {
            // The body's room type is overwritten with the stored room's type, so the service
            // works with the persisted type instead of the one the client sent.
            request.Message.Body.RoomType = room.RoomType;
            var responseMessage = await this.service.TransferRoom(room, request.Message);
            await request.Connection.Reply(request.Message, responseMessage);
        }
    }

    /// <summary>
    /// Forwards a transfer cancellation to every connection of the destination user, with no body
    /// and no excluded connection.
    /// </summary>
    private async Task OnRoomTransferCancelReq(ConnectionMessage<RoomTransferCancelMessage> evt)
    {
        // Dst.UserId is read with Value, so the message must name a destination user.
        await this.connectionManager.SendEventToPeerAsyncByUserId(
            message: evt.Message,
            dst: evt.Message.Dst.UserId.Value,
            body: null,
            excludeConnectionId: null);
    }
    
    /// <summary>
    /// Broadcasts a "PEER_ACK" event of type RoomUpdated, with the room id as text, to the given
    /// users, skipping one connection.
    /// </summary>
    private async Task NotifyRoomActivityChanged(IEnumerable<Guid> userIds, MessageEndPoint src, Guid roomId, Guid excludeConnectionId)
    {
        var payload = new PeerAcknowledgeMessage
        {
            MessageType = PeerAcknowledgeMessageType.RoomUpdated,
            ResourceId = roomId.ToString()
        };
        
        await this.connectionManager.SendEventToPeersAsyncByUserId(
            messageType: "PEER_ACK",
            userIds: userIds,
            src: src,
            body: payload,
            excludeConnectionId: excludeConnectionId);
    }

    /// <summary>
    /// Logs the failure, then maps it to a reply: UnauthorizedAccessException becomes an
    /// unauthorized reply, anything else a 500 error.
    /// </summary>
    private async Task OnError<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
    {
        RoomMessagesBackgroundServiceLog.LogErrorOnHandler(logger, LogSource, exception);
        if (exception is UnauthorizedAccessException)
        {
            await request.Connection.ReplyUnauthorized(request.Message);
        } 
        else
        {
            await request.Connection.ReplyError(request.Message, 500);
        }
    }

    /// <summary>
    /// Reuses OnError with a fresh UnauthorizedAccessException, so rejected messages are logged and
    /// answered the same way as authorization failures thrown inside a handler.
    /// </summary>
    private async Task OnUnauthorized<T>(ConnectionMessage<T> message) where T : RequestBody
    {
       await this.OnError(message, new UnauthorizedAccessException());
    }
}
