/*
 * Hosted service that subscribes to call-related internal messages and events when it starts,
 * checks each message's connection for authorization, and runs a handler for it. The create
 * request also passes a "ChatCore" permission check, and so does the invite request. Nine request
 * types are forwarded unchanged to the injected ICallMessageHandler. This class handles the rest
 * itself: room-based call lookup, call creation, cancel relay, pushing status changes to room
 * members, and participant cleanup when a connection goes away. Every subscription is kept in one
 * CompositeDisposable, which StopAsync disposes. Authorization failures and exceptions thrown by
 * handlers both end in HandleAuthorizationFailure, which picks the reply from the exception type.
 */
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.CallService.Host.Common.MediatRServices.CallCreation;
using Dratavo.Mellerex.CallService.Implementation.Interfaces;
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Event;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.SignalingService.Common;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using System.Reactive.Disposables;
using Dratavo.Mellerex.RoomService.Client.Interfaces;

namespace Dratavo.Mellerex.CallService.Host.Common.BackgroundServices;

/// <summary>
/// Acts as both the call creator and a call message handler: it implements ICallMessageHandler and
/// also holds another ICallMessageHandler, which receives the plain forwarded calls.
/// </summary>
public class CallMessagesBackgroundService : BackgroundService, ICallCreatorService, ICallMessageHandler
{
    private readonly IConnectionManager _connectionManager;
    private readonly IInternalMessagesService _internalMessagesService;
    private readonly ICallContextService _callService;
    private readonly IRoomServiceClient _roomClient;
    private readonly ICallMessageHandler _callMessageHandler;
    private readonly ICallContextManager _callContextManager;
    private readonly ICallParticipantManager _callParticipantManager;
    private readonly ICoturnConfigurationProviderService _coturnConfigurationProviderService;
    private readonly IOptions<RequestTimeoutConfiguration> _requestTimeoutConfiguration;
    /// <summary>
    /// Passed to the failure log so entries show which handler failed.
    /// </summary>
    private const string HandlerName = nameof(CallMessagesBackgroundService);
    private readonly ILogger<CallMessagesBackgroundService> _logger;

    /// <summary>
    /// Collects the subscription for every message stream so StopAsync can release them all in one
    /// call; derived types can add their own.
    /// </summary>
    protected readonly CompositeDisposable Subscriptions = new();

    public CallMessagesBackgroundService(IConnectionManager connectionManager, IInternalMessagesService internalMessagesService, ICallContextService callService, IRoomServiceClient roomClient,
        ICallMessageHandler callMessageHandler, ICallContextManager callContextManager, ICallParticipantManager callParticipantManager, ICoturnConfigurationProviderService coturnConfigurationProviderService,
        IOptions<RequestTimeoutConfiguration> requestTimeoutConfiguration, ILogger<CallMessagesBackgroundService> logger)
    {
        _connectionManager = connectionManager;
        _internalMessagesService = internalMessagesService;
        _callService = callService;
        _roomClient = roomClient;
        _callMessageHandler = callMessageHandler;
        _callContextManager = callContextManager;
        _callParticipantManager = callParticipantManager;
        _coturnConfigurationProviderService = coturnConfigurationProviderService;
        _requestTimeoutConfiguration = requestTimeoutConfiguration;
        _logger = logger;
    }

    /// <summary>
    /// Returns as soon as the subscriptions are in place; from then on, work happens only inside
    /// the subscription callbacks until StopAsync disposes them.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        CallMessagesBackgroundServiceLog.LogStartListeningForCallMessages(_logger, LogLevel.Information);
        RegisterCallMessages();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each request pipeline has the same shape: filter the stream by message type, authorize the
    /// sender's connection (HandleUnauthorized answers on failure), then run the handler through
    /// ExecuteSafeAsync, which sends any thrown exception to HandleAuthorizationFailure.
    /// </summary>
    private void RegisterCallMessages()
    {
        Subscriptions.Add(
            _internalMessagesService.On<CallCancelMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallCancelMessage, HandleAuthorizationFailure)));

        // Call creation also needs the "ChatCore" permission; a refusal reaches
        // HandleAuthorizationFailure, which replies Forbidden with the permission details.
        Subscriptions.Add(
            _internalMessagesService.On<CallCreateRequestMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .IsAllowed("ChatCore", HandleAuthorizationFailure)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallCreateMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<CallGetByRoomIdRequestMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallGetByRoomIdRequestMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<CallJoinRequestMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallJoinRequest, HandleAuthorizationFailure)));

        Subscriptions.Add(
           _internalMessagesService.On<CallUsersListRequest>()
               .Authorize(message => message.Connection!, HandleUnauthorized)
               .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallUsersListRequest, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<CallInviteMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .IsAllowed("ChatCore", null)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallInvitationMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<CallLeaveMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallLeaveMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<CallParticipantStateChangeMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleParticipantStateChangeMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<PeerMediaStateMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleMellerexPeerMediaStateMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<MediaDescriptionMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleMediaDescriptionMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
            _internalMessagesService.On<IceCandidatesMessage>()
                .Authorize(message => message.Connection!, HandleUnauthorized)
                .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleIceCandidatesMessage, HandleAuthorizationFailure)));

        Subscriptions.Add(
           _internalMessagesService.On<CallDeleteRequestMessage>()
               .Authorize(message => message.Connection!, HandleUnauthorized)
               .SubscribeAsyncConcurrent(msg => msg.ExecuteSafeAsync(HandleCallDeletionMessage, HandleAuthorizationFailure)));

        // Call status changes and user-left events carry no request to answer, so their errors can
        // only be logged.
        Subscriptions.Add(
            _callService.CallStatusChanged.SubscribeAsyncConcurrent(callStatusChange => SafeOperation.ExecuteSafeAsync(() => HandleCallStatusChanged(callStatusChange!), ex =>
            {
                _logger.LogError(ex, "Error While processing call status changed");
            })));

        Subscriptions.Add(
            _connectionManager.UserLeft
                .SubscribeAsyncConcurrent(c => SafeOperation.ExecuteSafeAsync(() => HandleUserLeft(c), ex =>
                {
                    _logger.LogError(ex, "Error while processing UserLeft event");
                })));
    }

    /// <summary>
    /// Subscriptions are disposed before the base stop runs, so no new messages start being handled
    /// during shutdown.
    /// </summary>
    public override Task StopAsync(CancellationToken cancellationToken)
    {
        CallMessagesBackgroundServiceLog.LogStopListeningForCallMessages(_logger, LogLevel.Information);
        Subscriptions.Dispose();
        return base.StopAsync(cancellationToken);
    }

    private async Task HandleCallGetByRoomIdRequestMessage(ConnectionMessage<CallGetByRoomIdRequestMessage> request)
    {
        var(connection, requestMessage) = request;

        // Despite its name, this holds the room's participant user ids; All is true when the
        // requester is not among them (and also when the list is empty), and in both cases the
        // reply is Unauthorized.
        var isParticipant = await _roomClient.GetRoomParticipants(requestMessage.Body.RoomId);
        if (isParticipant.All(p => p != connection.UserId))
        {
            await connection.ReplyUnauthorized(requestMessage);
        }
        else
        {
            // Only the first call in the room that has not ended is considered.
            var call = (await _callService.GetByRoomId(requestMessage.Body.RoomId, evictCache: false)).FirstOrDefault(c=>c.CallStatus != CallStatus.Ended);
            if (call != null)
            {
                // A call is returned if it has moved past Created, or if it is still Created and
                // younger than the invite timeout. With a 30-second timeout, a Created call that
                // started 10 s ago is returned; one that started 45 s ago is ended. A Created call
                // with no StartTime compares as false and is also ended.
                if (call.CallStatus != CallStatus.Created || (DateTime.UtcNow - call.StartTime) < TimeSpan.FromSeconds(GetCallTimeoutInSec())) // Only return active calls
                {
                    // The requester's own connection is left out of the participant list. A
                    // missing StartTime is reported as the current time, and each participant's
                    // endpoint must carry a user id.
                    await connection.Reply(requestMessage,
                        new CallGetByRoomIdResponseMessage
                        {
                            CallId = call.CallId,
                            RoomId = call.RoomId,
                            CallType = call.CallType,
                            CallStatus = call.CallStatus,
                            StartTime = new DateTimeOffset(call.StartTime ?? DateTime.UtcNow).ToUnixTimeMilliseconds(),
                            CallEstablishedTime = call.GetCallEstablishedTime(),
                            Participants = call.Participants
                                .Where(p => p.ConnectionId != connection.ConnectionId)
                                .Select(p => new CallUser
                                {
                                    UserId = p.EndPoint!.UserId!.Value,
                                    ConnectionId = p.ConnectionId,
                                    Server = p.EndPoint!.Server,
                                    OnHold = p.OnHold,
                                    IsClientRecording = p.IsClientRecording,
                                    JoinTime = p.JoinTime,
                                })
                                .ToList()
                        });
                }
                else
                {
                    _logger.LogInformation("Ending a non established call that's older than {TimeoutInSec} seconds", GetCallTimeoutInSec());
                    // The stale call is ended before NotFound is sent, so later lookups for the
                    // room no longer find it.
                    await _callContextManager.EndCall(call);
                    await connection.ReplyNotFound(requestMessage);
                }
            }
            else
            {
                await connection.ReplyNotFound(requestMessage);
            }
        }
    }

    private int GetCallTimeoutInSec()
    {
        // Reads the "CALL_INVITE" entry of the request timeout map and falls back to 30 seconds
        // when the options value is null or the key is absent.
        return _requestTimeoutConfiguration.Value?.RequestTimeoutMap.TryGetValue("CALL_INVITE", out var timeout) == true ? timeout : 30;
    }

    public Task HandleCallLeaveMessage(ConnectionMessage<CallLeaveMessage> request)
    {
        return _callMessageHandler.HandleCallLeaveMessage(request);
    }

    public async Task HandleMellerexPeerMediaStateMessage(ConnectionMessage<PeerMediaStateMessage> messageEvent)
    {
        await _callMessageHandler.HandleMellerexPeerMediaStateMessage(messageEvent);
    }

    public async Task HandleCallCancelMessage(ConnectionMessage<CallCancelMessage> request)
    {
        // Relays the cancel message as it is to the destination user by user id; the message must
        // name a destination user.
        await _connectionManager.SendEventToPeerAsyncByUserId(request.Message, request.Message.Dst.UserId!.Value);
    }

    public async Task HandleCallCreateMessage(ConnectionMessage<CallCreateRequestMessage> request)
    {
        var connection = request.Connection;

        // Stays empty unless the request names a room. The room participants become status objects
        // with only ParticipantId set, and the list is built once so both the success reply and
        // the already-exists reply can use it.
        IEnumerable<CallParticipantStatus>? existingParticipants = [];
        if (request.Message.Body.RoomId.HasValue)
        {
            var roomId = request.Message.Body.RoomId.Value;
            existingParticipants = (await _roomClient.GetAsync(roomId)).Participants
                .Select(p => new CallParticipantStatus { ParticipantId = p.UserId }).ToList();
        }

        // Built before the try block because both catch branches need its RoomId, CallMode and
        // CallType.
        var callConfiguration = MapUnifiedMessageToCallConfiguration(request.Message);
        try
        {
            // A null result from creation is answered with BadRequest instead of an exception.
            var call = await _callService.CreateAsync(callConfiguration, connection.UserId!.Value);
            if (call == null)
            {
                await connection.ReplyBadRequest(request.Message, new ExceptionMessage
                {
                    Details = "Invalid Request: Unable to create call context"
                });
                return;
            }

            // The reply includes ICE server settings for the creator, looked up by the creator's
            // user id as a string.
            await connection.Reply(request.Message, new CallCreateResponseMessage
            {
                CallId = call.CallId,
                RoomId = call.RoomId,
                Participants = existingParticipants,
                CallMode = callConfiguration.CallMode,
                CallType = callConfiguration.CallType,
                IceServers = _coturnConfigurationProviderService.GetLocalCachedIceServersConfiguration(connection.UserId!.Value.ToString()),
            });
        }
        catch (CallAlreadyExistsException ex)
        {
            // An existing call is reported as BadRequest, carrying that call's id so the client
            // can use it instead of creating a new one.
            CallMessagesBackgroundServiceLog.LogFailedToCreateCall(_logger, ex);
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
            // On any other failure, a call in the room that is still Created (RoomId is Guid.Empty
            // when none was given) is ended. The exception is then rethrown so ExecuteSafeAsync
            // sends an error reply.
            var existingCall =(await _callService.GetByRoomId(callConfiguration.RoomId, evictCache: false)).FirstOrDefault(c => c.CallStatus == CallStatus.Created);
            if (existingCall != null)
            {
                await _callContextManager.EndCall(existingCall);
            }
            throw;
        }
    }

    public Task HandleCallJoinRequest(ConnectionMessage<CallJoinRequestMessage> request)
    {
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

    public Task HandleParticipantStateChangeMessage(ConnectionMessage<CallParticipantStateChangeMessage> request)
    {
        return _callMessageHandler.HandleParticipantStateChangeMessage(request);
    }

    /// <summary>
    /// After an abnormal close, the method waits for the reconnection task; true means the
    /// connection came back, and nothing is removed. After a normal close, or a failed
    /// reconnection, the connection is removed from every call linked to it that has not ended.
    /// </summary>
    public async Task HandleUserLeft(ConnectionLeftEntity connectionLeftEntity)
    {
        if (!connectionLeftEntity.NormalClosure)
        {
            var result = await connectionLeftEntity.AwaitReconnectionTask;
            if (result)
            {
                return;
            }
        }

        var connectionId = connectionLeftEntity.ConnectionId;
        // The endpoint is built from this server's id together with the departing user and
        // connection, to identify the participant to remove.
        var endPoint = new MessageEndPoint(_connectionManager.GetServerId(), connectionLeftEntity.UserId, connectionId);
        var calls = await _callService.GetCallsByConnectionId(connectionId, evictCache: false);
        foreach (var call in calls.Where(c => c.CallStatus != CallStatus.Ended))
        {
            await BroadcastLeaveCallMessageAndRemoveParticipant(call, endPoint);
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

    /// <summary>
    /// Does nothing when the call, the endpoint or the endpoint's connection id is null; otherwise
    /// removes the participant through the participant manager.
    /// </summary>
    private async Task BroadcastLeaveCallMessageAndRemoveParticipant(CallContextModel call, MessageEndPoint endPoint)
    {
        if (call is not null && endPoint is not null && endPoint.ConnectionId is not null)
        {
            await _callParticipantManager.RemoveParticipant(call, endPoint, false);
        }
    }

    /// <summary>
    /// Participants are fetched from the room service on each change, and the CALL_STATUS_CHANGED
    /// event is sent to each of them by user id.
    /// </summary>
    private async Task HandleCallStatusChanged(CallStatusChange callStatusChange)
    {
        var participants = await _roomClient.GetRoomParticipants(callStatusChange.RoomId);
        var callStatusChanged = new CallStatusChanged
        {
            CallId = callStatusChange.CallId,
            CallStatus = callStatusChange.CallStatus,
            RoomId = callStatusChange.RoomId,
        };
        await _connectionManager.SendEventToPeersAsyncByUserId("CALL_STATUS_CHANGED", participants,
            callStatusChanged);
    }

    /// <summary>
    /// Only the room id and call type come from the request; they default to Guid.Empty and
    /// VoiceOnly when absent. Mode is set to PeerToPeer, lifetime to Explicit, and silent invite to
    /// false for every request.
    /// </summary>
    private static CallConfiguration MapUnifiedMessageToCallConfiguration(UnifiedMessage<CallCreateRequestMessage> unifiedMessage)
    {
        var callConfiguration = new CallConfiguration
        {
            RoomId = unifiedMessage.Body?.RoomId ?? Guid.Empty,
            Profile = new CallProfile()
            {
                CallType = unifiedMessage.Body?.CallType ?? CallType.VoiceOnly,
                SilentInvite = false
            },
            RoomContextLifetime = RoomContextLifetime.Explicit,
            CallMode = CallMode.PeerToPeer
        };

        return callConfiguration;
    }

    /// <summary>
    /// Wraps a failed authorization in a new UnauthorizedAccessException so it goes through the
    /// same logging and reply path as handler errors.
    /// </summary>
    private async Task HandleUnauthorized<T>(ConnectionMessage<T> message) where T : RequestBody
    {
        await HandleAuthorizationFailure(message, new UnauthorizedAccessException());
    }

    /// <summary>
    /// Logs first, then replies by exception type: UnauthorizedAccessException gives Unauthorized,
    /// UserNotAllowedException gives Forbidden with its HasPermission and IsFeatureEnabled values,
    /// and any other exception gives a 500 error.
    /// </summary>
    private async Task HandleAuthorizationFailure<T>(ConnectionMessage<T> message, Exception exception) where T : RequestBody
    {
        CallMessagesBackgroundServiceLog.LogErrorOnHandler(_logger, HandlerName, exception);
        if (exception is UnauthorizedAccessException)
        {
            await message.Connection.ReplyUnauthorized(message.Message);
        }
        else if (exception is UserNotAllowedException e)
        {
            await message.Connection.ReplyForbidden(message.Message, new UnauthorizedMessage()
            {
                HasPermission = e?.AccessControlResult.HasPermission,
                IsFeatureEnabled = e?.AccessControlResult.IsFeatureEnabled
            });
        }
        else
        {
            await message.Connection.ReplyError(message.Message, 500);
        }
    }
}
