/*
 * Subscribes, from the constructor, to the internal setup-request and peer-acknowledgement streams
 * and to the connection manager's user-left stream, so handling starts as soon as an instance
 * exists. Both message types pass an authorization step that is given a callback answering with an
 * unauthorized reply. They then run inside a wrapper that sends any exception to an error reply
 * chosen by the exception's type. A completed setup maps the connection to its user, replies with
 * endpoint and client settings, and publishes an online event. A user-left event publishes an
 * offline event only when neither a reconnect nor another connection keeps the user present.
 */
using System.Reactive.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Signaling;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;
using ObservableExtensions = Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils.ObservableExtensions;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <summary>
///     Handles responses to signaling messages.
/// </summary>
public class SignalingMessageHandler
{
    /// <summary>
    ///     The internal message service.
    /// </summary>
    private readonly IInternalMessagesService _internalMessagesService;

    /// <summary>
    ///     The logger.
    /// </summary>
    private readonly ILogger<SignalingMessageHandler> _logger;

    /// <summary>
    ///     The connection manager.
    /// </summary>
    private readonly IConnectionManager _connectionManager;

    /// <summary>
    ///     The pubsub service.
    /// </summary>
    private readonly IMessagingService _messagingService;

    /// <summary>
    ///     Signaling (web socket) Client Keep Alive Interval.
    /// </summary>
    private readonly int _clientKeepAliveIntervalInSec;

    /// <summary>
    ///     Max number of signaling connections that can be established in parallel
    /// </summary>
    private readonly int _maxSigConns;

    /// <summary>
    /// Source of room settings; every setup reply reads the per-room participant limit from it.
    /// </summary>
    private readonly IRoomSettingsService _roomSettingsService;

    /// <summary>
    /// Per-request timeout map; only its CALL_INVITE entry is read, to fill the invite timeout sent
    /// to clients.
    /// </summary>
    private readonly RequestTimeoutConfiguration _requestTimeoutConfiguration;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SignalingMessageHandler" /> class
    /// </summary>
    /// <param name="logger">An instance of <see cref="ILogger" />.</param>
    /// <param name="internalMessagesService">The internal message service.</param>
    /// <param name="connectionManager">The connection manager.</param>
    /// <param name="messagingService">The message service.</param>
    /// <param name="webSocketConnectionConfig">The web socket connection configuration.</param>
    /// <param name="roomSettingsService">the room setting service for this room</param>
    /// <param name="requestTimeoutConfiguration">RequestTimeoutConfiguration instance.</param>
    public SignalingMessageHandler(ILogger<SignalingMessageHandler> logger,
        IInternalMessagesService internalMessagesService, IConnectionManager connectionManager,
        IMessagingService messagingService, IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        IRoomSettingsService roomSettingsService, IOptions<RequestTimeoutConfiguration> requestTimeoutConfiguration)
    {
        _internalMessagesService = internalMessagesService;
        _logger = logger;
        _connectionManager = connectionManager;
        _messagingService = messagingService;
        // Falls back to 360 seconds when configuration leaves the keep-alive interval unset; every
        // setup reply sends this value to clients.
        _clientKeepAliveIntervalInSec = webSocketConnectionConfig.Value.ClientKeepAliveIntervalInSec ?? 360;
        // Defaults to 250 when unset; it is passed as the concurrency argument only for
        // setup-request handling, and the other subscriptions are made without it.
        _maxSigConns = webSocketConnectionConfig.Value.MaxConcurrentSignalingConnects ?? 250;
        _roomSettingsService = roomSettingsService;
        _requestTimeoutConfiguration = requestTimeoutConfiguration.Value;
        // The handlers read the fields as soon as messages arrive, so every field must be assigned
        // before this call.
        Listen();
    }

    /// <summary>
    ///     Listens for messages, that we can process.
    /// </summary>
    private void Listen()
    {
        // Exceptions thrown while handling a setup request go to the error reply, which picks an
        // unauthorized or an internal-error response by exception type.
        _internalMessagesService.On<SignalingSetupRequest>()
            .Authorize(message => message.Connection, message => ReplyErrorUnableHandleMessageAsync(message))
            .SubscribeAsyncConcurrent(authMessage => authMessage.ExecuteSafeAsync(HandleAuthMessage,
                (failedMessage, ex) =>
                    ReplyErrorUnAuthorizedRequestAsync(failedMessage, ex)), _maxSigConns);

        // Peer acknowledgements use the same authorization and error-reply path as setup requests,
        // but without the concurrency argument.
        _internalMessagesService.On<PeerAcknowledgeMessage>()
            .Authorize(message => message.Connection, message => ReplyErrorUnableHandleMessageAsync(message))
            .SubscribeAsyncConcurrent(peerMessage => peerMessage.ExecuteSafeAsync(HandlePeerMessage,
                (failedMessage, ex) => ReplyErrorUnAuthorizedRequestAsync(failedMessage, ex)));

        //Handle On user connection left method
        _connectionManager.UserLeft
            .Where(entity => entity is { UserId: not null })
            .SubscribeAsyncConcurrent(entity => SafeOperation.ExecuteSafeAsync(() => OnUserLeftAsync(entity),
                ex => SignalingMessageHandlerLog.LogErrorDeserializingMessage(_logger, ex)));
    }

    /// <summary>
    ///     On User Left
    /// </summary>
    /// <param name="connectionLeftEntity">The connection left entity</param>
    private async Task OnUserLeftAsync(ConnectionLeftEntity connectionLeftEntity)
    {
        var userId = connectionLeftEntity.UserId;
        // For a normal closure the && short-circuits, so the reconnection task is never awaited.
        // For an abnormal closure the handler waits here until that task completes, which delays
        // any offline event.
        if ((!connectionLeftEntity.NormalClosure && await connectionLeftEntity.AwaitReconnectionTask) ||
            (userId.HasValue && _connectionManager.HasActiveConnections(userId.Value)))
        {
            // Exit when
            // 1. We have not took a normal close and user reconnect succeeded
            // 2. User has active connections
            return;
        }

        // The subscription already filters out entities without a UserId, so this check only
        // restates that for the nullable type.
        if (userId.HasValue)
        {
            // Broadcast in case no other active connections
            SignalingMessageHandlerLog.LogPublishingOfflineStatus(_logger, LogLevel.Debug, userId);
            var onlineUser = new UserOnlineStatusEvent
            {
                UserId = userId.Value,
                IsOnline = false
            };

            // Published to the local server only, the same way the online event is published
            // during setup.
            await _messagingService.PublishToLocalServerAsync(onlineUser);
        }
    }

    /// <summary>
    ///     Gets the user timeout if specified for the call
    /// </summary>
    private int? GetCallInviteTimeoutInSeconds()
    {
        // Returns null both when the map is absent and when it lacks the CALL_INVITE key, so in
        // either case clients get no invite timeout rather than a default.
        return _requestTimeoutConfiguration.RequestTimeoutMap != null &&
               _requestTimeoutConfiguration.RequestTimeoutMap.TryGetValue("CALL_INVITE", out var timeout)
            ? timeout
            : null;
    }

    /// <summary>
    /// Steps run in sequence: the connection-to-user mapping is awaited before the reply is sent,
    /// and the reply is awaited before the online event is published.
    /// </summary>
    private async Task HandleAuthMessage(ConnectionMessage<SignalingSetupRequest> request)
    {
        // Start tick for the processing-time metric. TickCount64 counts milliseconds, so a start
        // of 1200 and an end of 1235 records 35. Nothing is recorded when the method returns early
        // or throws.
        var tick = Environment.TickCount64;
        var connection = request.Connection;
        var message = request.Message;
        var body = request.Message.Body;
        var src = message.Src;

        //Accept connection id if user is reconnecting
        if (body.ConnectionId.HasValue)
        {
            SignalingMessageHandlerLog.LogDeviceReconnected(_logger, LogLevel.Information,
                src.UserId ?? body.ConnectionId);
            // Both the connection and the message source take the client's previous id, so the
            // endpoint in the reply carries that id rather than the new one.
            connection.ConnectionId = body.ConnectionId.Value;
            src.ConnectionId = body.ConnectionId.Value;
        }

        //User already disconnected, don't broadcast to online
        if (connection.IsClosed)
        {
            // Returning here skips the mapping, the reply and the online event, so a connection
            // that closed during setup is never published as online.
            SignalingMessageHandlerLog.LogConnectionBrokeWhileAuth(_logger, LogLevel.Debug, connection.ConnectionId);
            return;
        }

        //Map connection to user
        var userId = connection.UserId!.Value;
        // If UserId is null, .Value on the line above throws InvalidOperationException, and the
        // error path answers that with status 500.
        connection.Online = true;
        await _connectionManager.MapToUser(userId, connection);

        //Respond to user
        var roomSetting = await _roomSettingsService.GetSettings(CancellationToken.None);
        // Settings are fetched without cancellation. UserExternalId, UserName and UserType are
        // null when the connection has no user object.
        await connection.Reply(message, new SignalingSetupResponse
        {
            EndPoint = new MessageEndPoint(_connectionManager.GetServerId(), connection.UserId,
                connection.ConnectionId),
            ClientKeepAliveInSec = _clientKeepAliveIntervalInSec,
            ClientSettings = new ClientConfigutation
            {
                ParticipantLimitPerRoom = roomSetting.ParticipantLimitPerRoom,
                CallInviteTimeoutInSec = GetCallInviteTimeoutInSeconds()
            },
            UserExternalId = connection.User?.ExternalId,
            UserName = connection.User?.UserName,
            UserType = connection.User?.Type
        });

        //Broadcast user online
        SignalingMessageHandlerLog.LogUpdatingOnlineStatus(_logger, LogLevel.Debug, userId);
        var onlineUser = new UserOnlineStatusEvent
        {
            UserId = userId,
            IsOnline = true
        };
        await _messagingService.PublishToLocalServerAsync(onlineUser);
        // Recorded only after publishing succeeds; an exception at any earlier step skips the
        // metric.
        SignalingEvents.ProcessedAuthMessage(Environment.TickCount64 - tick);
    }

    private async Task HandlePeerMessage(ConnectionMessage<PeerAcknowledgeMessage> request)
    {
        // Forwards the acknowledgement by the sender's user id and connection id, with the third
        // argument left null.
        await _connectionManager.SendEventToPeerAsyncByUserId(
            request.Message, request.Connection.UserId!.Value, null,
            request.Connection.ConnectionId);
    }

    /// <summary>
    /// Maps a handling failure to a reply. A not-valid-session exception sends unauthorized with
    /// its internal message. An UnauthorizedAccessException sends unauthorized with its text and
    /// the default ErrorCode. Anything else sends status 500.
    /// </summary>
    private async Task ReplyErrorUnAuthorizedRequestAsync<T>(ConnectionMessage<T> connectionMessage, Exception exception)
        where T : RequestBody
    {
        var connection = connectionMessage.Connection;
        if (exception is NotValidSessionException sessionException)
        {
            SignalingMessageHandlerLog.LogErrorNotValidSession(_logger, sessionException);
            await connection.ReplyUnauthorized(connectionMessage.Message, sessionException.InternalMessage);
        }
        else if (exception is UnauthorizedAccessException unauthorizedEx)
        {
            SignalingMessageHandlerLog.LogErrorUnAuthorizedRequest(_logger, unauthorizedEx);
            await connection.ReplyUnauthorized(connectionMessage.Message,
                new ExceptionMessage(unauthorizedEx.Message, default(ErrorCode)));
        }
        else
        {
            SignalingMessageHandlerLog.LogErrorUnableHandleMessage(_logger, exception);
            // Every exception type not matched above ends here, including
            // InvalidOperationException from a missing user id.
            await connection.ReplyError(connectionMessage.Message,
                StatusCodes.Status500InternalServerError);
        }
    }

    /// <summary>
    ///     Replies that the request is not authorized.
    /// </summary>
    private async Task ReplyErrorUnableHandleMessageAsync<T>(ConnectionMessage<T> request)
        where T : RequestBody
    {
        // Reuses the unauthorized branch with a new UnauthorizedAccessException, so rejected
        // messages get an unauthorized reply with that exception's default message and the default
        // ErrorCode.
        await ReplyErrorUnAuthorizedRequestAsync(request, new UnauthorizedAccessException());
    }
}
