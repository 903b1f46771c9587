/*
 * Routes signaling requests, events and responses to client connections: directly when the target
 * connection is registered on this server, otherwise by serializing the message and posting it to
 * the target's server by connection id. Outgoing requests and events are resolved through the
 * route map to every connection of a participant (when Dst.UserId is set) or to the single
 * Dst.ConnectionId. They are then copied per target with a concrete endpoint and sent
 * concurrently, with each target's outcome collected through an unbounded channel. Requests
 * register a completion source in the task-completion repository before sending and then await it
 * for the reply. A failed send refreshes the route-map entry once and retries. Messages from other
 * servers enter through HandleInterServerMessage, while messages from local clients are pushed to
 * MessageSource subscribers.
 */
using System.Reactive.Subjects;
using System.Text.Json;
using System.Threading.Channels;

using Microsoft.AspNetCore.Http;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.Utils.Json;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Implementation.Handlers;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.SignalingService.Implementation.Route;

/// <summary>
/// Holds no per-request state of its own; pending requests live in the task-completion repository
/// and locations in the route-map service, so one instance can serve concurrent calls.
/// </summary>
public class MessageRouter(
    IRouteMapService routeMapService,
    IConnectionRepository connectionRepository,
    ITaskCompletionRepository taskCompletionRepository,
    IInterMellerexMessageClient interMellerexMessageClient,
    IUnifiedMessageSerializer unifiedMessageSerializer)
    : IMessageRouter
{

    private readonly IRouteMapService _routeMapService = routeMapService;
    private readonly IConnectionRepository _connectionRepository = connectionRepository;
    private readonly ITaskCompletionRepository _taskCompletionRepository = taskCompletionRepository;
    private readonly IInterMellerexMessageClient _interMellerexMessageClient = interMellerexMessageClient;
    private readonly IUnifiedMessageSerializer _unifiedMessageSerializer = unifiedMessageSerializer;

    /// <summary>
    /// A plain Rx Subject keeps no history, so subscribers only receive messages pushed after they
    /// subscribe, and OnNext runs them on the pushing thread.
    /// </summary>
    private readonly Subject<ConnectionMessage> _messageSource = new();
    public Subject<ConnectionMessage> MessageSource => _messageSource;

    /// <summary>
    /// Delivers an event only to a connection registered on this server; when the connection is
    /// elsewhere or gone, nothing is sent and no error is raised.
    /// </summary>
    public async Task SendEventLocally<T>(UnifiedMessage<T> message) where T : RequestBody
    {
        // Only events are accepted here; a request or response passed in throws before any lookup.
        if (message.MessageType != MessageType.Event)
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");


        // TryGetConnection reads Dst.ConnectionId.Value, so a message without a connection id
        // throws InvalidOperationException instead of being skipped.
        if (TryGetConnection(message, out var connection))
        {
            await connection.Send(message);
        }
    }

    /// <summary>
    /// Like SendEvent, except that every per-target copy gets eventBody as its body instead of the
    /// body already on the message.
    /// </summary>
    public Task<IEnumerable<bool>> ForwardEvent<T>(UnifiedMessage<T> message, T eventBody) where T : RequestBody
    {
        return SendEventImpl(message, eventBody);
    }

    /// <summary>
    /// Fans an event out to every resolved target; the result holds one send outcome per target, or
    /// a single false when no route exists.
    /// </summary>
    public Task<IEnumerable<bool>> SendEvent<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        return SendEventImpl(message);
    }

    /// <summary>
    /// Client-originated request: copies keep their own body unless a non-null body is given, and
    /// nothing is converted to a server request.
    /// </summary>
    public Task<IEnumerable<ConnectionMessage>> ForwardRequest<T>(UnifiedMessage<T> message, T body = null)
        where T : RequestBody
    {
        return SendRequestImpl(message, body);
    }

    /// <summary>
    /// Streaming variant of the request fan-out that yields each reply as soon as it arrives.
    /// Because this is an async iterator, the message-type check and route lookups only run once
    /// enumeration starts, not when the method is called.
    /// </summary>
    public async IAsyncEnumerable<ConnectionMessage> ForwardRequestAsync<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        var isServerInitiatedRequest = false;
        IEnumerable<RouteMapModel> connectionsMap = null;

        // If the message destination is not specified, the request is sent to all the connections of the participant
        // for example, if a user initiates a call, the request should be sent to all his/her connections
        var participantId = message.Dst.UserId;

        if (message.MessageType != MessageType.Request)
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");

        // A user id takes precedence; if both user id and connection id are set, the connection id
        // is ignored.
        if (participantId.HasValue)
        {
            connectionsMap = await _routeMapService.GetRouteMapByParticipantIdAsync(participantId.Value!);
        }
        // However if the destination is specified, there is only one specific connection the request is sent to
        // For example, if a user requests to join a room, he/she specifies the request to be sent to the connection the room is on
        else
        {
            // With no user id, Dst.ConnectionId must be set, otherwise Value throws.
            var connection = await _routeMapService.GetRouteMapByConnectionIdAsync(message.Dst.ConnectionId!.Value);
            connectionsMap = connection == null ? [] : [connection];
        }

        // An unknown participant or connection yields exactly one ClientNotConnected error
        // carrying no connection.
        if (connectionsMap == null || !connectionsMap.Any())
        {
            yield return new ConnectionMessageError(null, ConnectionMessageErrorCodeEnum.ClientNotConnected);
            yield break;
        }

        // Unbounded, so TryWrite from the senders always succeeds while the channel is open and no
        // sender waits on the reader.
        var responseChannel = Channel.CreateUnbounded<ConnectionMessage>();

        // The fan-out runs in the background so replies can be streamed while other targets are
        // still pending. The finally block completes the writer, which ends the read loop even if
        // a send throws; such a target simply contributes no reply.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.WhenAll(connectionsMap.Select(SendToConnectionWithErrorHandling));
            }
            finally
            {
                responseChannel.Writer.TryComplete();
            }
        });

        // Replies arrive in completion order, not route-map order, so callers must not match them
        // to targets by position.
        await foreach (var response in responseChannel.Reader.ReadAllAsync())
        {
            yield return response;
        }

        async Task SendToConnectionWithErrorHandling(RouteMapModel connection)
        {
            // Works on ShallowCopy's result, and it is that result whose Dst is replaced, so every
            // target gets its own endpoint built from its route-map entry.
            var denormalizedMessage = message.ShallowCopy();
            var relativeDest = new MessageEndPoint
            {
                ConnectionId = connection.ConnectionId,
                UserId = connection.ParticipantId,
                Server = connection.ServerId
            };
            denormalizedMessage!.Dst = relativeDest;
            if (isServerInitiatedRequest)
            {
                denormalizedMessage = _taskCompletionRepository.ConvertToServerRequest(denormalizedMessage, connection.ConnectionId!.Value);
            }

            // The completion source is registered before sending, so a reply that arrives
            // immediately already has a pending entry to complete.
            var completionSource = _taskCompletionRepository.AddToRequestList(denormalizedMessage, connection.ConnectionId!.Value);
            // Passing true allows exactly one retry after a route-map refresh.
            var (success, responseMessage) = await SendUnifiedMessageToConnectionWithRetry(denormalizedMessage, completionSource, true);
            // When the reply says the outgoing connection was not found, the target is sent a
            // cancel event (if it is local) and the reply's payload becomes a 408 error response.
            if (success && responseMessage is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.OutgoingConnectionNotFound })
            {
                // Restores the per-target endpoint in case Dst is null at this point, because both
                // the cancel event and the error response are addressed from it.
                denormalizedMessage.Dst ??= relativeDest;
                await SendCancelEventLocally(denormalizedMessage);
                responseMessage.Message = GetCachedErrorResponse(denormalizedMessage);
            }

            responseChannel.Writer.TryWrite(responseMessage);
        }
    }
    /// <summary>
    /// Server-originated request: each per-target copy goes through ConvertToServerRequest before
    /// being registered and sent.
    /// </summary>
    public Task<IEnumerable<ConnectionMessage>> SendRequest<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        return SendRequestImpl(message, default, true);
    }

    /// <summary>
    /// Returns the connection ids that could not be served here, or null when the message was
    /// handled, so callers must check for null, not for an empty list.
    /// </summary>
    public async Task<IEnumerable<Guid>> HandleInterServerMessage(string message)
    {
        JsonHelper.TryDeserialize<UnifiedMessageHeader>(message, out var unifiedMessageHeader);
        // The typed message is rebuilt from the header, and the raw header is kept on it as
        // OriginalMessage.
        var internalMessage = _unifiedMessageSerializer.Deserialize(unifiedMessageHeader, out _);
        internalMessage.OriginalMessage = unifiedMessageHeader;
        // If the destination connection is not registered here, the message goes no further and
        // its id is reported as unroutable.
        if (!TryGetConnection(internalMessage, out var connection))
        {
            return new[] { internalMessage.Dst.ConnectionId!.Value };
        }

        var isCachedResponse = false;
        // A response completes a request that is waiting on this server, keyed from the message
        // and its source connection.
        if (unifiedMessageHeader.MessageType == MessageType.Response)
        {
            isCachedResponse = HandleCachedResponse(internalMessage);
        }
        else
        {
            TaskCompletionSource<ConnectionMessage> completionSource = null;
            if (unifiedMessageHeader.MessageType == MessageType.Request)
            {
                // An inbound request is registered for the local connection, so that the local
                // client's reply can be captured and relayed back to the requesting server.
                completionSource = _taskCompletionRepository.AddToRequestList(internalMessage, connection.ConnectionId);
            }

            // Dst is captured before delivery so it can be restored if it is null afterwards; the
            // cancel handling and the relay below both read it.
            var dstEndPoint = internalMessage.Dst;
            isCachedResponse = await SendEventLocallyForInterServerMessage(internalMessage);

            if (isCachedResponse)
            {
                internalMessage.Dst ??= dstEndPoint;
                // A cancel event arriving from another server also cancels the matching pending
                // request held here.
                if (MessageUtil.IsCancelMessage(internalMessage))
                {
                    _taskCompletionRepository.CancelRequest(internalMessage);
                }

                if (completionSource != null)
                {
                    // Runs after the local client answers the relayed request. A not-found error
                    // turns into a cancel event to the local connection, and a real response is
                    // sent back over the inter-server channel.
                    _ = completionSource.Task.ContinueWith(async responseTask =>
                    {
                        var response = await responseTask;
                        if (response is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.OutgoingConnectionNotFound })
                        {
                            await SendCancelEventToConnection(internalMessage, connection);
                        }
                        else if (response.Message?.MessageType == MessageType.Response)
                        {
                            // A response without its own destination is sent back to the endpoint
                            // that originated the request.
                            response.Message.Dst ??= internalMessage.Src;
                            await SendUnifiedMessageToConnectionOverInterServerChannel(response.Message);
                        }
                    });
                }
            }
        }

        List<Guid> unroutableConnectionIds = null;
        if (!isCachedResponse)
        {
            // Undelivered messages report only their Dst connection id, for example one
            // unreachable response yields a one-element list.
            unroutableConnectionIds = [internalMessage.Dst.ConnectionId!.Value];
        }

        return unroutableConnectionIds;
    }

    public void HandleLocalServerMessage(ISignalingConnection connection, IUnifiedMessage message)
    {
        // Client messages are not routed here; they are wrapped with their connection and handed
        // to whatever subscribed to MessageSource.
        _messageSource.OnNext(new ConnectionMessage(connection, message));
    }

    /// <summary>
    /// Builds a cancel event reusing the original Src, Dst and Id: a call-cancel for a call invite,
    /// checked first, otherwise a room-transfer-cancel. It goes through SendEvent, so a
    /// user-addressed message cancels on all of that user's connections. Any other message yields
    /// [false] and nothing is sent.
    /// </summary>
    public async Task<IEnumerable<bool>> SendCancelEvent<T>(UnifiedMessage<T> message) where T : RequestBody
    {
        if (MessageUtil.IsCallInviteMessage(message, out var callInviteMessage))
        {
            var internalMessage = MellerexMessageHelper.GetCallCancelEventMessage(message.Src, message.Dst, message.Id, callInviteMessage.CallId);
            return await SendEvent(internalMessage);
        }

        if (MessageUtil.IsRoomTransferMessage(message, out var roomMessage))
        {
            var internalMessage = MellerexMessageHelper.GetRoomTransferCancelEventMessage(message.Src, message.Dst, message.Id, roomMessage.RoomId);
            return await SendEvent(internalMessage);
        }
        return [false];
    }
    /// <summary>
    /// Buffered form of the request fan-out: it returns only after every target has replied or
    /// failed. If isServerInitiatedRequest is set, the request conversion applies and body is not
    /// used.
    /// </summary>
    private async Task<IEnumerable<ConnectionMessage>> SendRequestImpl<T>(UnifiedMessage<T> message, T body = null, bool isServerInitiatedRequest = false)
    where T : RequestBody
    {
        IEnumerable<RouteMapModel> connectionsMap = null;

        // If the message destination is not specified, the request is sent to all the connections of the participant
        // for example, if a user initiates a call, the request should be sent to all his/her connections
        var participantId = message.Dst.UserId;

        if (message.MessageType != MessageType.Request)
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");

        if (participantId.HasValue)
        {
            connectionsMap = await _routeMapService.GetRouteMapByParticipantIdAsync(participantId.Value!);
        }
        // However if the destination is specified, there is only one specific connection the request is sent to
        // For example, if a user requests to join a room, he/she specifies the request to be sent to the connection the room is on
        else
        {
            var connection = await _routeMapService.GetRouteMapByConnectionIdAsync(message.Dst.ConnectionId!.Value);
            connectionsMap = connection == null ? [] : [connection];
        }

        if (connectionsMap == null || !connectionsMap.Any())
        {
            // The unknown-target case returns one ClientNotConnected error instead of an empty
            // list.
            return [new ConnectionMessageError(null, ConnectionMessageErrorCodeEnum.ClientNotConnected)];
        }

        var responseChannel = Channel.CreateUnbounded<ConnectionMessage>();

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.WhenAll(connectionsMap.Select(SendToConnectionWithErrorHandling));
            }
            finally
            {
                responseChannel.Writer.TryComplete();
            }
        });

        // Replies are collected in arrival order until the background task completes the writer.
        var result = new List<ConnectionMessage>();
        await foreach (var response in responseChannel.Reader.ReadAllAsync())
        {
            result.Add(response);
        }

        return result;

        async Task SendToConnectionWithErrorHandling(RouteMapModel connection)
        {
            var denormalizedMessage = message.ShallowCopy();
            var relativeDest = new MessageEndPoint
            {
                ConnectionId = connection.ConnectionId,
                UserId = connection.ParticipantId,
                Server = connection.ServerId
            };
            denormalizedMessage!.Dst = relativeDest;
            if (isServerInitiatedRequest)
            {
                // Server-initiated conversion takes priority, so a body passed together with it is
                // not applied.
                denormalizedMessage = _taskCompletionRepository.ConvertToServerRequest(denormalizedMessage, connection.ConnectionId!.Value);
            }
            else if (body != null)
            {
                denormalizedMessage.Body = body;
            }

            var completionSource = _taskCompletionRepository.AddToRequestList(denormalizedMessage, connection.ConnectionId!.Value);
            var (success, responseMessage) = await SendUnifiedMessageToConnectionWithRetry(denormalizedMessage, completionSource, true);
            if (success && responseMessage is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.OutgoingConnectionNotFound })
            {
                denormalizedMessage.Dst ??= relativeDest;
                await SendCancelEventLocally(denormalizedMessage);
                responseMessage.Message = GetCachedErrorResponse(denormalizedMessage);
            }

            responseChannel.Writer.TryWrite(responseMessage);
        }
    }

    /// <summary>
    /// Returns true only when the message is a call invite or a room transfer and a matching cancel
    /// event was sent on the given connection.
    /// </summary>
    private async Task<bool> SendCancelEventToConnection(IUnifiedMessage message, ISignalingConnection connection)
    {
        if (MessageUtil.IsCallInviteMessage(message, out var callInviteMessage))
        {
            var cancelMessage = MellerexMessageHelper.GetCallCancelEventMessage(message.Src, message.Dst, message.Id, callInviteMessage.CallId);
            await connection.Send(cancelMessage);
            return true;
        }

        if (MessageUtil.IsRoomTransferMessage(message, out var roomMessage))
        {
            var cancelMessage = MellerexMessageHelper.GetRoomTransferCancelEventMessage(message.Src, message.Dst, message.Id, roomMessage.RoomId);
            await connection.Send(cancelMessage);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends the cancel only when the message's Dst connection is registered here; otherwise it
    /// returns false.
    /// </summary>
    private async Task<bool> SendCancelEventLocally(IUnifiedMessage message)
    {
        if (TryGetConnection(message, out var connection))
        {
            return await SendCancelEventToConnection(message, connection);
        }

        return false;
    }


    /// <summary>
    /// Sends a request locally if the destination connection is registered here, otherwise across
    /// servers. It then awaits the completion source for the reply, and the caller must have
    /// registered that source beforehand.
    /// </summary>
    private async Task<(bool isSent, ConnectionMessage message)> SendUnifiedMessageToConnectionWithRetry(IUnifiedMessage message,
        TaskCompletionSource<ConnectionMessage> completionSource, bool isRetry)
    {
        if (message.MessageType != MessageType.Request)
        {
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");
        }

        ArgumentNullException.ThrowIfNull(completionSource);

        // A message without a destination connection is reported unsent and its completion source
        // is not awaited.
        if (message.Dst == null || !message.Dst.ConnectionId.HasValue)
        {
            return (false, null);
        }

        bool isSent;
        // Both the lookup result and a non-null connection are required before choosing local
        // delivery.
        if (_connectionRepository.GetConnectionByConnectionId(message.Dst.ConnectionId!.Value, out var connection) &&
            connection != null)
        {
            isSent = await SendEventLocallyForInterServerMessage(message);
        }
        else
        {
            isSent = await SendUnifiedMessageToConnectionOverInterServerChannel(message);
        }

        if (!isSent && isRetry)
        {
            // Example: Dst.Server is A and the refreshed entry places the connection on B, so the
            // retry goes to B; if the refresh finds nothing, A is kept.
            message.Dst.Server = (await _routeMapService.RefreshRouteMapCache(message.Dst.ConnectionId!.Value))?.ServerId ?? message.Dst.Server;
            return await SendUnifiedMessageToConnectionWithRetry(message, completionSource, false);
        }

        return (isSent, await completionSource.Task);
    }

    /// <summary>
    /// Counterpart for responses and events: same local-or-remote choice and single
    /// refresh-and-retry, but no reply is awaited.
    /// </summary>
    private async Task<bool> SendInternalMessageToConnectionWithRetry(IUnifiedMessage message, bool isRetry = true)
    {
        // Requests are refused because they need a completion source, which only the request path
        // provides.
        if (message.MessageType == MessageType.Request)
        {
            throw new InvalidOperationException("Wrong Message Type. Only Response / Event allowed");
        }

        if (message.Dst == null || !message.Dst.ConnectionId.HasValue)
        {
            return false;
        }

        bool res;
        if (_connectionRepository.GetConnectionByConnectionId(message.Dst.ConnectionId!.Value, out var connection) &&
            connection != null)
        {
            res = await SendEventLocallyForInterServerMessage(message);
        }
        else
        {
            res = await SendUnifiedMessageToConnectionOverInterServerChannel(message);
        }
        if (!res && isRetry)
        {
            message.Dst.Server = (await _routeMapService.RefreshRouteMapCache(message.Dst.ConnectionId!.Value))?.ServerId ?? message.Dst.Server;
            return await SendInternalMessageToConnectionWithRetry(message, false);
        }


        return res;
    }

    /// <summary>
    /// Serializes the whole message and posts it to Dst.Server by connection id. Only a non-null
    /// result with status code 200 counts as sent.
    /// </summary>
    private async Task<bool> SendUnifiedMessageToConnectionOverInterServerChannel(IUnifiedMessage message)
    {
        var serializedMessage = JsonHelper.Serialize(message);
        var res = await _interMellerexMessageClient.SendByConnectionId(message.Dst.Server,
            message.Dst.ConnectionId.Value, serializedMessage);

        return res != null && res.StatusCode == 200;
    }

    /// <summary>
    /// Completes the waiting request for a response whose destination connection is registered
    /// here. It needs Src.ConnectionId to build the lookup id, and it returns false when that
    /// connection is not local.
    /// </summary>
    private bool HandleCachedResponse(IUnifiedMessage message)
    {
        if (_connectionRepository.GetConnectionByConnectionId(message.Dst.ConnectionId!.Value, out var connection))
        {
            var taskRespondId = TaskCompletionRepository.GetRequestRespondId(message, message.Src.ConnectionId!.Value);
            _taskCompletionRepository.HandleWaitingRequests(taskRespondId, message, message.Dst.ConnectionId!.Value, connection);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true once the message is handed to the local connection; false means the connection
    /// is not registered on this server.
    /// </summary>
    private async Task<bool> SendEventLocallyForInterServerMessage(IUnifiedMessage message)
    {
        if (TryGetConnection(message, out var connection))
        {
            await connection.Send(message);
            return true;
        }
        return false;
    }

    private bool TryGetConnection(IUnifiedMessage message, out ISignalingConnection connection)
    {
        // Dst and Dst.ConnectionId must be set; Value on a missing id throws
        // InvalidOperationException.
        return _connectionRepository.GetConnectionByConnectionId(message.Dst.ConnectionId!.Value, out connection);
    }

    /// <summary>
    /// Event fan-out: one bool per resolved target, in completion order, or a single false when no
    /// target is found.
    /// </summary>
    private async Task<IEnumerable<bool>> SendEventImpl<T>(UnifiedMessage<T> message, T eventBody = null) where T : RequestBody
    {
        // If the message destination is not specified, the request is sent to all the connections of the participant
        // for example, if a user initiates a call, the request should be sent to all his/her connections
        var participantId = message.Dst.UserId;

        if (message.MessageType != MessageType.Event)
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");

        IEnumerable<RouteMapModel> connectionsMap;
        if (participantId.HasValue)
        {
            connectionsMap = await _routeMapService.GetRouteMapByParticipantIdAsync(participantId.Value!);
        }

        // However if the destination is specified, there is only one specific connection the request is sent to
        // For example, if a user requests to join a room, he/she specifies the request to be sent to the connection the room is on
        else
        {
            var connection = await _routeMapService.GetRouteMapByConnectionIdAsync(message.Dst.ConnectionId!.Value);
            connectionsMap = connection == null ? [] : [connection];
        }

        if (connectionsMap == null || !connectionsMap.Any())
        {
            return [false];
        }

        var responseChannel = Channel.CreateUnbounded<bool>();

        _ = Task.Run(async () =>
        {
            try
            {
                // The finally block completes the writer even if a send throws, so the result loop
                // below always ends.
                await Task.WhenAll(connectionsMap.Select(connection => SendToConnectionWithErrorHandling(connection)));
            }
            finally
            {
                responseChannel.Writer.TryComplete();
            }

            async Task SendToConnectionWithErrorHandling(RouteMapModel connection)
            {
                var denormalizedMessage = message.ShallowCopy();
                var relativeDest = new MessageEndPoint
                {
                    ConnectionId = connection.ConnectionId,
                    UserId = connection.ParticipantId,
                    Server = connection.ServerId
                };
                denormalizedMessage!.Dst = relativeDest;
                if (eventBody != null)
                {
                    denormalizedMessage.Body = eventBody;
                }

                // Cancel events first cancel the matching pending request in the repository and
                // are then delivered like any other event.
                if (MessageUtil.IsCancelMessage(denormalizedMessage))
                {
                    _taskCompletionRepository.CancelRequest(denormalizedMessage);
                }

                // Events go through the internal send path, so each target gets at most one retry
                // after a route-map refresh.
                var success = await SendInternalMessageToConnectionWithRetry(denormalizedMessage, true);

                responseChannel.Writer.TryWrite(success);
            }
        });

        var result = new List<bool>();
        await foreach (var response in responseChannel.Reader.ReadAllAsync())
        {
            result.Add(response);
        }

        return result;
    }

    /// <summary>
    /// Builds the 408 RemoteEndpointUnreachable response used when a request's target connection
    /// disappeared. It keeps the request's Id and name so the waiting side can match it, and it has
    /// no source endpoint.
    /// </summary>
    private static UnifiedMessage<ExceptionMessage> GetCachedErrorResponse(IUnifiedMessage message) =>
      MellerexMessageHelper.BuildErrorResponse(
                    message.Id,
                    message.MessageName,
                    src: null,
                    dst: message.Dst,
                    statusCode: StatusCodes.Status408RequestTimeout,
                    errorBody: new ExceptionMessage
                    {
                        Details = "Request timeout.",
                        ErrorCode = ErrorCode.RemoteEndpointUnreachable
                    });
}
