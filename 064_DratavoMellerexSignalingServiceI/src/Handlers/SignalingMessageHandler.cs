/*
 * Wires three reactive subscriptions when the handler is built: authorized signaling setup
 * requests, authorized peer acknowledgements, and user-left notifications from the connection
 * manager. A setup request maps the connection to its user, replies with the endpoint and client
 * settings, then publishes an online status event to the local server. An acknowledgement is
 * handed to the connection manager with the sender's user and connection ids. A departure
 * publishes an offline event only if the client did not reconnect and the user has no other active
 * connection. Failures on either request path go to HandleProcessingErrorAsync, which replies 401
 * or 500 depending on the exception type.
 */
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.RoomService.Common.Configurations;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Signaling;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Utils;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

public class SignalingMessageHandler
{
    private readonly IInternalMessagesService _internalMessagesService;
    private readonly ILogger<SignalingMessageHandler> _logger;
    private readonly IConnectionManager _connectionManager;
    private readonly IMessagingService _messagingService;
    private readonly int keepAliveInSec;
    private readonly int maximumParallelConnections;
    private readonly IRoomSettingsService _roomSettingsService;
    private readonly RequestTimeoutConfiguration _requestTimeoutConfiguration;

    public SignalingMessageHandler(ILogger<SignalingMessageHandler> logger,
        IInternalMessagesService internalMessagesService, IConnectionManager connectionManager,
        IMessagingService messagingService, IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        IRoomSettingsService roomSettingsService, IOptions<RequestTimeoutConfiguration> requestTimeoutConfiguration)
    {
        _internalMessagesService = internalMessagesService;
        _logger = logger;
        _connectionManager = connectionManager;
        _messagingService = messagingService;
        // Falls back to 360 seconds when the configuration leaves the keep-alive unset; the value
        // is sent to clients in every setup response.
        keepAliveInSec = webSocketConnectionConfig.Value.ClientKeepAliveIntervalInSec ?? 360;
        // Falls back to 250 when unset; it caps how many setup requests are handled at once.
        maximumParallelConnections = webSocketConnectionConfig.Value.MaxConcurrentSignalingConnects ?? 250;
        _roomSettingsService = roomSettingsService;
        _requestTimeoutConfiguration = requestTimeoutConfiguration.Value;
        // The subscriptions are made in the constructor, so messages are processed as soon as the
        // handler exists.
        Initiate();
    }

    private void Initiate()
    {
        // Authorize reads the connection from each message; on failure it calls the
        // single-argument error overload, which replies 401. Requests that pass are run at most
        // maximumParallelConnections at a time.
        _internalMessagesService.On<SignalingSetupRequest>().Authorize(message => message.Connection, HandleProcessingErrorAsync<SignalingSetupRequest>).SubscribeAsyncConcurrent(
            async a =>
            {
                await TaskHelper.SafeOperation.ExecuteSafeAsync(a, HandleSignalingSetupRequestAsync,
                    HandleProcessingErrorAsync);
            }, maximumParallelConnections);

        // Acknowledgements use the same authorization and error handling but are subscribed
        // without the maximumParallelConnections limit.
        _internalMessagesService.On<PeerAcknowledgeMessage>().Authorize(message => message.Connection, HandleProcessingErrorAsync<PeerAcknowledgeMessage>)
            .SubscribeAsyncConcurrent(
                async a =>
                {
                    await TaskHelper.SafeOperation.ExecuteSafeAsync(a, HandleAcknowledgement,
                        HandleProcessingErrorAsync);
                });
        
        // Null entities and entities without a user id are dropped, since an offline status cannot
        // be published without a user.
        _connectionManager.UserLeft
            .Where(entity => entity?.UserId != null).SubscribeAsyncConcurrent(async a =>
            {
                await TaskHelper.SafeOperation.ExecuteSafeAsync(() => HandleSignalingConnectionLeft(a),
                    e =>
                    {
                        // There is no request to reply to here, so a failure is only logged.
                        SignalingMessageHandlerLog.LogErrorDeserializingMessage(_logger, e);
                        return;
                    });
            });
    }

    private async Task HandleSignalingConnectionLeft(ConnectionLeftEntity connectionLeftEntity)
    {
        var userId = connectionLeftEntity.UserId;
        // After an abnormal close the handler waits on the reconnection task; true means the
        // client came back, so no offline event is sent.
        if (!connectionLeftEntity.NormalClosure)
        {
            if (await connectionLeftEntity.AwaitReconnectionTask)
            {
                return;
            }
        }

        // The user may still be connected through another connection, in which case they remain
        // online.
        if (userId.HasValue && _connectionManager.HasActiveConnections(userId.Value))
        {
            // active connections found
            return;
        }

        if (userId.HasValue)
        {
            SignalingMessageHandlerLog.LogPublishingOfflineStatus(_logger, LogLevel.Debug, userId);
            var statusEvent = new UserOnlineStatusEvent { UserId = userId.Value, IsOnline = false };
            await _messagingService.PublishToLocalServerAsync(statusEvent);
        }
    }

    private async Task HandleSignalingSetupRequestAsync(
        ConnectionMessage<SignalingSetupRequest> request)
    {
        // Start tick for the processing-time metric reported at the end of the method.
        var t = Environment.TickCount64;
        var connection = request.Connection;
        var unifiedMessage = request.Message;
        var setupRequest = request.Message.Body;

        var src = unifiedMessage.Src;
         
        // A reconnecting client sends its previous connection id. It overwrites both the live
        // connection and the message source, so the reply endpoint and the user mapping carry the
        // old id.
        if (setupRequest.ConnectionId != null)
        {
            SignalingMessageHandlerLog.LogDeviceReconnected(_logger, LogLevel.Debug, src.UserId ?? setupRequest.ConnectionId);
            connection.ConnectionId = setupRequest.ConnectionId.Value;
            src.ConnectionId = setupRequest.ConnectionId.Value;
        }

        // If connection is already closed, return
        if (connection.IsClosed)
        {
            SignalingMessageHandlerLog.LogConnectionBrokeWhileAuth(_logger, LogLevel.Debug, connection.ConnectionId);
            return;
        }

        // Relies on Authorize having set the user id; a connection without one would throw here
        // and reach the 500 error path.
        var userId = connection.UserId.Value;
        connection.Online = true;
        // The connection is mapped to the user before the reply and the online event, so
        // HasActiveConnections already counts it.
        await _connectionManager.MapToUser(userId, connection);

        var roomSettings = await _roomSettingsService.GetSettings();
        await connection.Reply<SignalingSetupRequest, SignalingSetupResponse>(unifiedMessage, new SignalingSetupResponse
        {
            EndPoint = new MessageEndPoint(_connectionManager.GetServerId(), connection.UserId, connection.ConnectionId),
            ClientKeepAliveInSec = keepAliveInSec,
            ClientSettings = new ClientConfigutation
            {
                ParticipantLimitPerRoom = roomSettings.ParticipantLimitPerRoom,
                CallInviteTimeoutInSec = GetCallTimoutWithBuffer(),
            }
        });

        SignalingMessageHandlerLog.LogUpdatingOnlineStatus(_logger, LogLevel.Debug, userId);
        var statusEvent = new UserOnlineStatusEvent { UserId = userId, IsOnline = true };
        await _messagingService.PublishToLocalServerAsync(statusEvent);

        // Records elapsed milliseconds, for example 1500 − 1420 = 80.
        SignalingEvents.ProcessedAuthMessage(Environment.TickCount64 - t);
    }

    /// <summary>
    /// Returns the "CALL_INVITE" entry from the timeout map, or null if the map or the key is
    /// missing. For example, a map of {CALL_INVITE: 30} gives 30, and that value is sent to clients
    /// as CallInviteTimeoutInSec.
    /// </summary>
    private int? GetCallTimoutWithBuffer()
    {
        return _requestTimeoutConfiguration.RequestTimeoutMap != null &&
               _requestTimeoutConfiguration.RequestTimeoutMap.TryGetValue("CALL_INVITE", out var timeout) ? (int?)timeout : null;
    }

    private async Task HandleAcknowledgement(ConnectionMessage<PeerAcknowledgeMessage> request)
    {
        // Passes the whole acknowledgement message along with the sender's user id and connection
        // id.
        await _connectionManager.SendEventToPeerAsyncByUserId(request.Message,
            request.Connection.UserId!.Value, connectionId: request.Connection.ConnectionId);
    }

    /// <summary>
    /// Chooses the reply from the exception type. Session and authorization failures get an
    /// unauthorized reply; everything else gets a 500.
    /// </summary>
    private async Task HandleProcessingErrorAsync<T>(ConnectionMessage<T> connectionMessage, Exception exception) where T : RequestBody
    {
        var connection = connectionMessage.Connection;

        if(exception is NotValidSessionException sessionException)
        {
            // handling for scenario auth error.
            SignalingMessageHandlerLog.LogErrorNotValidSession(_logger, sessionException);
            // Replies with the exception's own InternalMessage, so its error code and text reach
            // the client unchanged.
            await connection.ReplyUnauthorized<T, ExceptionMessage>(connectionMessage.Message, sessionException.InternalMessage);
        }
        else if (exception is UnauthorizedAccessException unauthorizedEx)
        {
            // auth error scenario
            SignalingMessageHandlerLog.LogErrorUnAuthorizedRequest(_logger, unauthorizedEx);
            // Builds the reply from the exception text and always uses the InvalidSession code.
            await connection.ReplyUnauthorized<T, ExceptionMessage>(connectionMessage.Message, 
                new ExceptionMessage(unauthorizedEx.Message, ErrorCode.InvalidSession));
        }
        else
        {
            SignalingMessageHandlerLog.LogErrorUnableHandleMessage(_logger, exception);
            // Any other exception, including failures inside the setup or acknowledgement
            // handlers, becomes a generic 500 reply.
            await connection.ReplyError<T>(connectionMessage.Message, 500);
        }
    }

    // Not authorized/unknown connection: reply a 401 unauth
    private async Task HandleProcessingErrorAsync<T>(ConnectionMessage<T> request) where T : RequestBody
    {
       // A new UnauthorizedAccessException routes the request through the branch above, which
       // gives a 401 with the InvalidSession code and the exception's default message.
       await HandleProcessingErrorAsync(request, new UnauthorizedAccessException());
    }
}
