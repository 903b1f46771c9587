/*
 * Runs as a hosted service that subscribes to typed call requests from the internal message bus,
 * and also to call status changes and user-left events, then routes each item to a handler. Every
 * request stream is authorized against its connection, is processed concurrently, and has its
 * exceptions funnelled into OnError, which turns them into an unauthorized, forbidden or 500
 * reply. Room lookup, call creation and cancel are handled here; join, leave, invite, media
 * negotiation, state change, user list and deletion requests are forwarded to the injected
 * ICallMessageHandler. Subscriptions are created in ExecuteAsync and all torn down together in
 * StopAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Utils;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;
using CallCreateRequestMessage = Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.CallCreateRequestMessage;
using TaskHelper = Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;

namespace Dratavo.DorriRo.LiveSupport.CallService.Host.Common.BackgroundServices;

/// <summary>
/// Implements ICallMessageHandler, but most of those members simply delegate to the injected
/// _callMessageHandler rather than doing the work themselves.
/// </summary>
public class CallMessagesBackgroundService(
    IConnectionManager connectionManager,
    IInternalMessagesService internalMessagesService,
    ICallContextService callService,
    IRoomServiceClient roomClient,
    ICallMessageHandler callMessageHandler,
    ICallContextManager callContextManager,
    ICallParticipantManager callParticipantManager,
    ICoturnConfigurationProviderService coturnConfigurationProviderService,
    IOptions<RequestTimeoutConfiguration> requestTimeoutConfiguration,
    ILogger<CallMessagesBackgroundService> logger)
    : BackgroundService, ICallCreatorService, ICallMessageHandler
{
    private readonly IConnectionManager _connectionManager = connectionManager;
    private readonly IInternalMessagesService _internalMessagesService = internalMessagesService;
    private readonly ICallContextService _callService = callService;
    private readonly IRoomServiceClient _roomClient = roomClient;
    /// <summary>
    /// Target of every one-line forwarding handler below, so behaviour for those message kinds
    /// lives entirely in this dependency.
    /// </summary>
    private readonly ICallMessageHandler _callMessageHandler = callMessageHandler;
    private readonly ICallContextManager _callContextManager = callContextManager;
    private readonly ICallParticipantManager _callParticipantManager = callParticipantManager;
    private readonly ICoturnConfigurationProviderService _coturnConfigurationProviderService = coturnConfigurationProviderService;
    private readonly IOptions<RequestTimeoutConfiguration> _requestTimeoutConfiguration = requestTimeoutConfiguration;
    private readonly ILogger<CallMessagesBackgroundService> _logger = logger;
    /// <summary>
    /// Holds every subscription made in SubscribeToMessages so a single Dispose in StopAsync ends
    /// all of them; in Rx, anything added after disposal is disposed immediately.
    /// </summary>
    protected readonly CompositeDisposable Subscriptions = new();

    /// <summary>
    /// Key looked up in RequestTimeoutMap to decide how long a Waiting call may stay pending.
    /// </summary>
    private const string CallInvite = "CALL_INVITE";

    /// <summary>
    /// Returns a completed task at once because the work runs inside the subscription callbacks,
    /// not in a loop; the stopping token is not used here, and teardown happens in StopAsync
    /// instead.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        CallMessagesBackgroundServiceLog.LogStartListeningForCallMessages(_logger, LogLevel.Information);
        SubscribeToMessages();
        return Task.CompletedTask;
    }

    private void SubscribeToMessages()
    {
        // Each pipeline follows the same shape: filter by message type, authorize the sender's
        // connection (OnUnauthorized on failure), then run the handler concurrently inside
        // ExecuteSafeAsync so a thrown exception reaches OnError instead of breaking the stream.
        // Handlers can therefore run in parallel for the same call and must tolerate that.
        Subscriptions.Add(
            _internalMessagesService
                .On<CallCancelMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallCancelMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallCancelMessage, OnError<CallCancelMessage>)));

        // Call creation adds an IsAllowed check on "ChatCore" after authorization, with OnError as
        // its failure callback.
        Subscriptions.Add(
            _internalMessagesService
                .On<CallCreateRequestMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallCreateRequestMessage>)
                .IsAllowed("ChatCore", OnError<CallCreateRequestMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallCreateMessage, OnError<CallCreateRequestMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<CallGetByRoomIdRequestMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallGetByRoomIdRequestMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallGetByRoomIdMessage, OnError<CallGetByRoomIdRequestMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<CallJoinRequestMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallJoinRequestMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallJoinRequest, OnError<CallJoinRequestMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<CallUsersListRequest>()
                .Authorize(message => message.Connection, OnUnauthorized<CallUsersListRequest>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallUsersListRequest, OnError<CallUsersListRequest>)));

        // Invitations get the same "ChatCore" check, but pass null instead of OnError as the
        // failure callback.
        Subscriptions.Add(
            _internalMessagesService
                .On<CallInviteMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallInviteMessage>)
                .IsAllowed("ChatCore", null)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallInvitationMessage, OnError<CallInviteMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<CallLeaveMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallLeaveMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallLeaveMessage, OnError<CallLeaveMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<CallParticipantStateChangeMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallParticipantStateChangeMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleParticipantStateChangeMessage, OnError<CallParticipantStateChangeMessage>)));

        // Peer media state events go through the same authorize and safe-execute pipeline as
        // requests.
        Subscriptions.Add(
            _internalMessagesService
                .On<PeerMediaStateMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<PeerMediaStateMessage>)
                .SubscribeAsyncConcurrent(
                    messageEvent => TaskHelper.SafeOperation.ExecuteSafeAsync(messageEvent, HandleMellerexPeerMediaStateMessage, OnError<PeerMediaStateMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<MediaDescriptionMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<MediaDescriptionMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleMediaDescriptionMessage, OnError<MediaDescriptionMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<IceCandidatesMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<IceCandidatesMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleIceCandidatesMessage, OnError<IceCandidatesMessage>)));

        Subscriptions.Add(
            _internalMessagesService
                .On<CallDeleteRequestMessage>()
                .Authorize(message => message.Connection, OnUnauthorized<CallDeleteRequestMessage>)
                .SubscribeAsyncConcurrent(
                    request => TaskHelper.SafeOperation.ExecuteSafeAsync(request, HandleCallDeletionMessage, OnError<CallDeleteRequestMessage>)));

        // Status changes come from the call service, not a client, so there is no authorization
        // step and no connection to reply to; failures are only logged.
        Subscriptions.Add(
            _callService.CallStatusChanged.SubscribeAsyncConcurrent(async statusChange =>
                await TaskHelper.SafeOperation.ExecuteSafeAsync(async () => await OnCallStatusChanged(statusChange), ex =>
                {
                    _logger.LogError(ex, "Error While processing call status changed");
                })));

        // Disconnects are raised by the connection manager; like status changes, any error is
        // logged rather than replied.
        Subscriptions.Add(
            _connectionManager.UserLeft
                .SubscribeAsyncConcurrent(async connectionLeftEntity =>
                {
                    await TaskHelper.SafeOperation.ExecuteSafeAsync(async () => await HandleUserLeft(connectionLeftEntity), ex =>
                    {
                        _logger.LogError(ex, "Error while processing UserLeft event");
                    });
                })
        );
    }

    /// <summary>
    /// Disposing the subscriptions first stops new messages from being dispatched before the base
    /// class finishes stopping.
    /// </summary>
    public override Task StopAsync(CancellationToken cancellationToken)
    {
        CallMessagesBackgroundServiceLog.LogStopListeningForCallMessages(_logger, LogLevel.Information);
        Subscriptions.Dispose();
        return base.StopAsync(cancellationToken);
    }

    /// <summary>
    /// Only a participant of the room may ask for its active call. A Waiting call that has been
    /// pending at least the invite timeout is ended on the spot and reported as not found, e.g.
    /// with a 30 s timeout a call started 45 s ago is ended, one started 10 s ago is returned.
    /// </summary>
    internal async Task HandleCallGetByRoomIdMessage(ConnectionMessage<CallGetByRoomIdRequestMessage> request)
    {
        var connection = request.Connection;
        var message = request.Message;

        var roomParticipants = await _roomClient.GetRoomParticipants(message.Body.RoomId);
        // All returns true for an empty list, so a room with no participants yields an
        // unauthorized reply.
        if (roomParticipants.All(r => r != connection.UserId))
        {
            await connection.ReplyUnauthorized(message);
            return;
        }

        // Finished calls are skipped; if several unfinished calls exist, the first in the order
        // GetByRoomId returns wins.
        var callContext = (await _callService.GetByRoomId(message.Body.RoomId)).FirstOrDefault(c => c.CallStatus != CallStatus.Finished);
        if (callContext == null)
        {
            await connection.ReplyNotFound(message);
            return;
        }

        if (callContext.CallStatus == CallStatus.Waiting)
        {
            var utcNow = DateTime.UtcNow;
            var pendingCallDuration = GetCallInviteTimeoutInSec();

            // A Waiting call with no StartTime is treated as already expired.
            if (callContext.StartTime == null || (utcNow - callContext.StartTime.Value).TotalSeconds >= pendingCallDuration)
            {
                _logger.LogInformation("Ending a non established call that's older than {TimeoutInSec} seconds", pendingCallDuration);
                await _callContextManager.EndCall(callContext, connection.UserId);
                await connection.ReplyNotFound(message);
                return;
            }
        }

        // A missing StartTime is reported as the current time. The participant list drops only the
        // requester's own connection, so other connections of the same user still appear, and a
        // participant endpoint without a UserId makes the Value access throw.
        await connection.Reply(message,
            new CallGetByRoomIdResponseMessage
            {
                CallId = callContext.CallId,
                RoomId = callContext.RoomId,
                CallType = callContext.CallType,
                CallStatus = callContext.CallStatus,
                StartTime = new DateTimeOffset(callContext.StartTime ?? DateTime.UtcNow).ToUnixTimeMilliseconds(),
                CallEstablishedTime = callContext.GetCallEstablishedTime(),
                Participants = callContext.Participants
                    .Where(p => p.ConnectionId != connection.ConnectionId)
                    .Select(p => new CallUser
                    {
                        UserId = p.EndPoint.UserId!.Value,
                        ConnectionId = p.ConnectionId,
                        Server = p.EndPoint.Server,
                        OnHold = p.OnHold,
                        IsClientRecording = p.IsClientRecording,
                        JoinTime = p.JoinTime
                    })
                    .ToList()
            });
    }

    /// <summary>
    /// Loads the room's current users when a RoomId is given, builds a fixed call configuration,
    /// and asks the call service to create the call. The reply carries the call ids, mode, type and
    /// ICE servers; an existing call becomes a bad-request reply describing that call, and any
    /// other failure ends the room's pending call before rethrowing.
    /// </summary>
    public async Task HandleCallCreateMessage(ConnectionMessage<CallCreateRequestMessage> request)
    {
        var connection = request.Connection;

        IEnumerable<CallParticipantStatus> existingParticipants = [];
        // Without a RoomId the participant list stays empty and GetCallConfiguration falls back to
        // Guid.Empty for the room.
        if (request.Message.Body.RoomId != null)
        {
            var roomContext = await _roomClient.GetAsync(request.Message.Body.RoomId.Value);
            // Materialized with ToList so the success and existing-call replies reuse one snapshot
            // without calling the room service again.
            existingParticipants = roomContext.Participants.Select(p => new CallParticipantStatus() { ParticipantId = p.UserId }).ToList();
        }

        var callConfiguration = GetCallConfiguration(request.Message);
        try
        {
            // A null UserId makes Value throw here, which lands in the general catch below and is
            // then rethrown to OnError.
            var call = await _callService.CreateAsync(callConfiguration, connection.UserId!.Value);
            if (call == null)
            {
                await connection.ReplyBadRequest(request.Message,
                    new ExceptionMessage() { Details = "Invalid Request: Unable to create call context" });
                return;
            }

            await connection.Reply(request.Message, new CallCreateResponseMessage
            {
                CallId = call.CallId,
                RoomId = call.RoomId,
                Participants = existingParticipants,
                CallMode = callConfiguration.CallMode,
                CallType = callConfiguration.CallType,
                IceServers = _coturnConfigurationProviderService.GetLocalCachedIceServersConfiguration(connection.UserId.Value.ToString())
            });
        }
        catch (CallAlreadyExistsException ex)
        {
            // This exception is answered directly and not rethrown, so OnError never sees it and
            // no cleanup runs.
            CallMessagesBackgroundServiceLog.LogFailedToCreateCall(_logger, ex);

            // The bad-request reply carries the id of the call that already exists and its room,
            // along with the requested mode and type.
            await connection.ReplyBadRequest(request.Message, new ExistingCallException(ex.Message)
            {
                CallId = ex.Call.CallId,
                RoomId = ex.RoomId,
                Participants = existingParticipants,
                CallMode = callConfiguration.CallMode,
                CallType = callConfiguration.CallType
            });
        }
        catch
        {
            // Attempt to cleanup pending call if present
            var call = (await _callService.GetByRoomId(callConfiguration.RoomId))
                .FirstOrDefault(c => c.CallStatus == CallStatus.Waiting);
            // Only a Waiting call is ended, so an established call in the room is left alone;
            // throw rethrows the original exception so ExecuteSafeAsync passes it to OnError for
            // the reply.
            if (call != null) await _callContextManager.EndCall(call, connection.UserId);
            throw;
        }
    }

    public async Task HandleCallCancelMessage(ConnectionMessage<CallCancelMessage> request)
    {
        // The cancel is relayed unchanged to the destination user; Dst.UserId must be set or Value
        // throws.
        await _connectionManager.SendEventToPeerAsyncByUserId(request.Message, request.Message.Dst.UserId!.Value);
    }

    public Task HandleCallJoinRequest(ConnectionMessage<CallJoinRequestMessage> request)
    {
        // Pure delegation; the same pattern applies to every forwarding handler below.
        return _callMessageHandler.HandleCallJoinRequest(request);
    }

    public Task HandleCallUsersListRequest(ConnectionMessage<CallUsersListRequest> request)
    {
        return _callMessageHandler.HandleCallUsersListRequest(request);
    }

    public Task HandleCallInvitationMessage(ConnectionMessage<CallInviteMessage> request)
    {
        return _callMessageHandler.HandleCallInvitationMessage(request);
    }

    public Task HandleCallLeaveMessage(ConnectionMessage<CallLeaveMessage> request)
    {
        return _callMessageHandler.HandleCallLeaveMessage(request);
    }

    public Task HandleMellerexPeerMediaStateMessage(ConnectionMessage<PeerMediaStateMessage> messageEvent)
    {
        return _callMessageHandler.HandleMellerexPeerMediaStateMessage(messageEvent);
    }

    public Task HandleParticipantStateChangeMessage(ConnectionMessage<CallParticipantStateChangeMessage> request)
    {
        return _callMessageHandler.HandleParticipantStateChangeMessage(request);
    }

    /// <summary>
    /// After an abnormal closure the method waits for the reconnection task and does nothing if the
    /// user came back. After a normal closure, or a failed reconnect, the connection is removed
    /// from every unfinished call it belongs to.
    /// </summary>
    public async Task HandleUserLeft(ConnectionLeftEntity connectionLeftEntity)
    {
        if (!connectionLeftEntity.NormalClosure)
        {
            bool userReconnected = await connectionLeftEntity.AwaitReconnectionTask;
            if (userReconnected) return;
        }

        // The leaving endpoint is described with this server's id, since the connection was held
        // here.
        var src = new MessageEndPoint(_connectionManager.GetServerId(), connectionLeftEntity.UserId, connectionLeftEntity.ConnectionId);

        var calls = await _callService.GetCallsByConnectionId(connectionLeftEntity.ConnectionId);
        foreach (var call in calls.Where(c => c.CallStatus != CallStatus.Finished))
        {
            // Calls are processed one at a time, so a failure in one stops removal from the
            // remaining calls and goes to the UserLeft error log.
            await HandleConnectionLeft(call, src);
        }
    }

    public Task HandleMediaDescriptionMessage(ConnectionMessage<MediaDescriptionMessage> request)
    {
        return _callMessageHandler.HandleMediaDescriptionMessage(request);
    }

    public Task HandleIceCandidatesMessage(ConnectionMessage<IceCandidatesMessage> request)
    {
        return _callMessageHandler.HandleIceCandidatesMessage(request);
    }

    public Task HandleCallDeletionMessage(ConnectionMessage<CallDeleteRequestMessage> request)
    {
        return _callMessageHandler.HandleCallDeletionMessage(request);
    }

    private async Task HandleConnectionLeft(Implementation.Model.CallContextModel call, MessageEndPoint endPoint)
    {
        // Removal happens only with a call and an endpoint carrying a ConnectionId; isOnCallLeave
        // false marks it as a disconnect rather than an explicit leave.
        if (call != null && endPoint?.ConnectionId != null) await _callParticipantManager.RemoveParticipant(call, endPoint, isOnCallLeave: false);
    }

    /// <summary>
    /// Broadcasts each status change to every current room participant by user id, not just to call
    /// participants.
    /// </summary>
    private async Task OnCallStatusChanged(Implementation.Model.CallStatusChange statusChange)
    {
        var peers = await _roomClient.GetRoomParticipants(statusChange.RoomId);
        var callStatusChanged = new CallStatusChanged
        {
            CallId = statusChange.CallId,
            CallStatus = statusChange.CallStatus,
            RoomId = statusChange.RoomId
        };
        await _connectionManager.SendEventToPeersAsyncByUserId("CALL_STATUS_CHANGED", peers, callStatusChanged);
    }

    /// <summary>
    /// Falls back to 30 seconds when the options value is null or has no CALL_INVITE entry; a
    /// configured value of 60 is returned as is.
    /// </summary>
    private int GetCallInviteTimeoutInSec()
    {
        var requestTimeoutMap = _requestTimeoutConfiguration.Value;
        if (requestTimeoutMap == null || !requestTimeoutMap.RequestTimeoutMap.TryGetValue(CallInvite, out var timeoutInSec))
        {
            return 30;
        }

        return timeoutInSec;
    }

    /// <summary>
    /// Logs the failure, then maps it to a reply: UnauthorizedAccessException gives unauthorized,
    /// UserNotAllowedException gives forbidden with its permission and feature flags, and anything
    /// else gives a 500 error.
    /// </summary>
    internal async Task OnError<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
    {
        CallMessagesBackgroundServiceLog.LogErrorOnHandler(_logger, nameof(CallMessagesBackgroundService), exception);
        if (exception is UnauthorizedAccessException)
        {
            await request.Connection.ReplyUnauthorized(request.Message);
        }
        else if (exception is UserNotAllowedException authzException)
        {
            await request.Connection.ReplyForbidden(request.Message,
                new UnauthorizedMessage { HasPermission = authzException.AccessControlResult.HasPermission, IsFeatureEnabled = authzException.AccessControlResult.IsFeatureEnabled });
        }
        else
        {
            await request.Connection.ReplyError(request.Message, 500);
        }
    }

    /// <summary>
    /// Every call is created as single-caller, lives while the user is in the room, and never uses
    /// a silent invite; a missing body or room gives Guid.Empty, and a missing call type defaults
    /// to Audio.
    /// </summary>
    private static CallConfiguration GetCallConfiguration(UnifiedMessage<CallCreateRequestMessage> request)
    {
        var callConfiguration = new CallConfiguration
        {
            RoomId = request.Body?.RoomId ?? Guid.Empty,
            Profile = new CallProfile() { CallType = request.Body?.CallType ?? CallType.Audio, SilentInvite = false },
            RoomContextLifetime = RoomContextLifetime.WhileUserInRoom,
            CallMode = CallMode.SingleCaller,
        };
        return callConfiguration;
    }

    /// <summary>
    /// Reuses OnError with a new UnauthorizedAccessException so failed authorization is logged and
    /// answered the same way as a thrown one.
    /// </summary>
    private async Task OnUnauthorized<T>(ConnectionMessage<T> message) where T : RequestBody
    {
        await OnError(message, new UnauthorizedAccessException());
    }
}
