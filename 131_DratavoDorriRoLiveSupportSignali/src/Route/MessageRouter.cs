/*
 * Routes signaling messages between connections, whether the target socket is on this server or on
 * another server reached through the inter-server client. Public send methods resolve the
 * destination into route-map entries (every connection of a participant, or one connection) and
 * send a per-target copy to each entry concurrently. Each result is written to an unbounded
 * channel that the caller drains. Requests register a completion source in the task-completion
 * repository before sending; on timeout a cancel event is sent and a 408 response replaces the
 * result. Messages relayed from other servers are delivered to the local socket, their answers are
 * sent back across servers, and failed sends refresh the route map and retry once.
 */
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route;

/// <inheritdoc />
public class MessageRouter(
    IRouteMapService routeMapService,
    IConnectionRepository connectionRepository,
    ITaskCompletionRepository taskCompletionRepository,
    IInterMellerexMessageClient interMellerexMessageClient,
    IUnifiedMessageSerializer unifiedMessageSerializer) : IMessageRouter
{
    /// <summary>
    /// Stream of messages received on this server's sockets; HandleLocalServerMessage pushes each
    /// one paired with its connection, and subscribers see them in push order.
    /// </summary>
    private readonly Subject<ConnectionMessage> messageSource = new();
    public Subject<ConnectionMessage> MessageSource => messageSource;

    private readonly IRouteMapService routeMapService = routeMapService;
    private readonly IConnectionRepository connectionRepository = connectionRepository;
    private readonly ITaskCompletionRepository taskCompletionRepository = taskCompletionRepository;
    private readonly IInterMellerexMessageClient interMellerexMessageClient = interMellerexMessageClient;
    private readonly IUnifiedMessageSerializer unifiedMessageSerializer = unifiedMessageSerializer;

    /// <summary>
    /// Delivers an event only when the destination connection is held on this server; otherwise it
    /// silently does nothing. Any non-event message throws.
    /// </summary>
    public async Task SendEventLocally<T>(UnifiedMessage<T> message) where T : RequestBody
    {
        if (message.MessageType != MessageType.Event)
        {
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");
        }

        if (TryGetLocalSignalingConnection(message, out var localSignalingConnection))
        {
            await localSignalingConnection.Send(message);
        }
    }
    
    /// <summary>
    /// Sends the event to every resolved connection with eventBody replacing each copy's body,
    /// returning one success flag per connection, or a single false when no connection is found.
    /// </summary>
    public async Task<IEnumerable<bool>> ForwardEvent<T>(UnifiedMessage<T> message, T eventBody) where T : RequestBody
        => await InternalSendEvent(message, eventBody);

    /// <summary>
    /// Same fan-out as ForwardEvent, but each copy keeps the message's own body.
    /// </summary>
    public async Task<IEnumerable<bool>> SendEvent<T>(UnifiedMessage<T> message) where T : RequestBody
        => await InternalSendEvent(message, null);

    /// <summary>
    /// Sends the request to every resolved connection and returns only after all have answered or
    /// failed; a non-null body replaces each copy's body.
    /// </summary>
    public async Task<IEnumerable<ConnectionMessage>> ForwardRequest<T>(UnifiedMessage<T> message, T? body = null)
        where T : RequestBody
        => await InternalSendRequest(message, body);

    /// <summary>
    /// Streaming form of ForwardRequest: responses are yielded as each connection answers, so a
    /// slow connection does not hold back the others. It takes no body override and does no
    /// server-request conversion.
    /// </summary>
    public async IAsyncEnumerable<ConnectionMessage> ForwardRequestAsync<T>(UnifiedMessage<T> message) where T : RequestBody
    {
        var connectionsMap = await GetAllConnectionsAsync(message, MessageType.Request);

        // With no route entries the stream yields one ConnectionNotFound error and ends, instead
        // of ending empty.
        if (connectionsMap == null || !connectionsMap.Any())
        {
            yield return new ConnectionMessageError(null, ConnectionMessageErrorCodeEnum.ConnectionNotFound);
            yield break;
        }

        var responseChannel = Channel.CreateUnbounded<ConnectionMessage>();
        // Sending runs in the background; SendToConnectionsAsync completes the writer once every
        // iteration is done, and that completion is what ends the read loop below.
        _ = Task.Run(() => SendToConnectionsAsync(connectionsMap, Iteration, responseChannel));

        var enumerator = responseChannel.Reader.ReadAllAsync().GetAsyncEnumerator();
        try
        {
            ConnectionMessage result = null!;
            while (await enumerator.MoveNextAsync())
            {
                result = enumerator.Current;
                yield return result;
            }
        }
        finally
        {
            if(enumerator is not null)
                await enumerator.DisposeAsync();
        }
        
        #region Local Functions
        
        async Task Iteration(RouteMapModel iteratedConnection)
        {
            // Each connection gets its own copy so that setting Dst for one target leaves the
            // other copies untouched.
            var messageCopy = message.ShallowCopy();
            // Set the connection/route information for the message
            var destination = new MessageEndPoint
            {
                ConnectionId = iteratedConnection.ConnectionId,
                UserId = iteratedConnection.ParticipantId,
                Server = iteratedConnection.ServerId
            };
            messageCopy.Dst = destination;

            // Registering before sending means a response that arrives quickly still finds its
            // waiting completion source.
            var taskCompletionSource = taskCompletionRepository.AddToRequestList(messageCopy,
                iteratedConnection.ConnectionId!.Value);
            var (isSuccess, result) = await SendRequestToConnectionAsync(messageCopy, taskCompletionSource, isRetry: true);

            // Timeout handling applies only when the request did reach the target. The target
            // connection gets the cancel event for the call invite or room transfer, and the
            // error's message becomes a 408 response.
            if (isSuccess && result is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.TimedOut })
            {
                // Dst is refilled from the saved endpoint if it is null after sending, because
                // both the cancel lookup and the 408 response read it.
                messageCopy.Dst ??= destination;
                await SendCancelEventLocally(messageCopy);
                result.Message = GetTimedOutMessage(messageCopy);
            }

            responseChannel.Writer.TryWrite(result!);
        }
        
        #endregion
    }
    
    /// <summary>
    /// Server-originated request: each per-connection copy is converted by the repository with
    /// ConvertToServerRequest before it is registered and sent.
    /// </summary>
    public async Task<IEnumerable<ConnectionMessage>> SendRequest<T>(UnifiedMessage<T> message) where T : RequestBody
        => await InternalSendRequest(message, isServerInitiatedRequest: true);

    /// <summary>
    /// Entry point for messages relayed from another server. The header is parsed first, then the
    /// serializer builds the typed message, which keeps the raw header. Returns null when delivery
    /// worked, otherwise a list holding the destination connection id.
    /// </summary>
    public async Task<IEnumerable<Guid>> HandleInterServerMessage(string message)
    {
        UnifiedMessageHeader header = default!;
        JsonHelper.TryDeserialize(message, out header);
        var deserializedMessage = unifiedMessageSerializer.Deserialize(header, out var eventBody);
        
        deserializedMessage.OriginalMessage = header;

        // The target socket is not on this server, so the message cannot be delivered here and its
        // connection id is reported back as undelivered.
        if (!TryGetLocalSignalingConnection(deserializedMessage, out var localSignalingConnection))
        {
            return [deserializedMessage.Dst.ConnectionId!.Value];
        }

        var sendingSucceed = false;
        // A relayed response completes a request that this server is waiting on, instead of being
        // pushed to the socket as a new message.
        if (header.MessageType == MessageType.Response)
        {
            sendingSucceed = HandleResponseLocally(deserializedMessage);
        }
        else
        {
            // A relayed request gets a completion source registered under the local connection, so
            // ReturnError can send the answer back to the originating server.
            var task = header.MessageType == MessageType.Request
                ? taskCompletionRepository.AddToRequestList(deserializedMessage, localSignalingConnection.ConnectionId)
                : null;

            var destination = deserializedMessage.Dst;
            sendingSucceed = await SendLocally(deserializedMessage);
            if (sendingSucceed)
            {
                deserializedMessage.Dst ??= destination;
                // A relayed cancel event also drops, through the repository, the pending request
                // it cancels, after the cancel has reached the socket.
                if (MessageUtil.IsCancelMessage(deserializedMessage))
                {
                    taskCompletionRepository.CancelRequest(deserializedMessage);
                }

                if (task != null)
                {
                    // The continuation is not awaited, so this method returns once the request is
                    // delivered, without waiting for its answer.
                    _ = task.Task.ContinueWith(ReturnError);
                }
            }
        }

        return sendingSucceed
            ? null!
            : new List<Guid> { deserializedMessage.Dst.ConnectionId!.Value };

        // Runs once the local client answers the relayed request or the wait times out. A timeout
        // sends the matching cancel event to the local socket; results whose message is not a
        // Response are dropped.
        async Task ReturnError(Task<ConnectionMessage> responseTask)
        {
            var response = await responseTask;
            if (response is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.TimedOut })
            {
                await SendCancelEventLocally(deserializedMessage, localSignalingConnection);
                return;
            }

            if (response.Message is not { MessageType: MessageType.Response })
            {
                return;
            }

            // Default destination of the response is the originator who sent the actual request.
            response.Message.Dst ??= deserializedMessage.Src;
            // The response goes back across servers toward the requester; the success flag of that
            // send is not checked.
            await SendToInterServerAsync(response.Message);
        }
    }

    /// <summary>
    /// Websocket handles the message locally.
    /// </summary>
    /// <param name="connection">The connection for the message.</param>
    /// <param name="message">The message.</param>
    public void HandleLocalServerMessage(ISignalingConnection connection, IUnifiedMessage message)
        => MessageSource.OnNext(new ConnectionMessage(connection, message));

    /// <summary>
    /// Builds the cancel counterpart of a call invite or room transfer, carrying the original Src,
    /// Dst and Id plus the call or room id. It sends that as an event to every resolved connection.
    /// Any other message yields a single false without sending.
    /// </summary>
    public async Task<IEnumerable<bool>> SendCancelEvent<T>(UnifiedMessage<T> message) where T : RequestBody
    {
        CallInviteMessage? callInviteMessage = null;
        RoomMessage? roomMessage = null;

        if (
            MessageUtil.IsCallInviteMessage(message, out callInviteMessage))
        {
            return await SendEvent(
                MellerexMessageHelper.GetCallCancelEventMessage(
                    message.Src,
                    message.Dst,
                    message.Id,
                    callInviteMessage!.CallId));
        }

        if (MessageUtil.IsRoomTransferMessage(message, out roomMessage))
        {
            return await SendEvent(
                MellerexMessageHelper.GetRoomTransferCancelEventMessage(
                    message.Src,
                    message.Dst,
                    message.Id,
                    roomMessage!.RoomId));
        }

        return [false];
    }

    #region Private

    /// <summary>
    /// Shared body of ForwardEvent and SendEvent; flags are collected in the order the sends
    /// finish, not in route-map order.
    /// </summary>
    private async Task<IEnumerable<bool>> InternalSendEvent<T>(UnifiedMessage<T> message, T? eventBody) where T : RequestBody
    {
        var connectionsMap = await GetAllConnectionsAsync(message, MessageType.Event);
        
        if (connectionsMap == null || !connectionsMap.Any())
        {
            return [false];
        }

        var responseChannel = Channel.CreateUnbounded<bool>();
        _ = Task.Run(() => SendToConnectionsAsync(connectionsMap, Iteration, responseChannel));
        
        var responses = new List<bool>();
        var enumerator = responseChannel.Reader.ReadAllAsync().GetAsyncEnumerator();
        try
        {
            while (await enumerator.MoveNextAsync())
            {
                responses.Add(enumerator.Current);
            }
        }
        finally
        {
            if(enumerator is not null)
                await enumerator.DisposeAsync();
        }

        return responses;

        async Task Iteration(RouteMapModel iteratedConnection)
        {
            var messageCopy = message.ShallowCopy();
            // Set the connection/route information for the message
            messageCopy.Dst = new MessageEndPoint
            {
                ConnectionId = iteratedConnection.ConnectionId,
                UserId = iteratedConnection.ParticipantId,
                Server = iteratedConnection.ServerId
            };

            if (eventBody is not null)
            {
                messageCopy.Body = eventBody;
            }

            // A cancel event first cancels, through the repository, the pending request it refers
            // to, and only then goes out.
            if (MessageUtil.IsCancelMessage(messageCopy))
            {
                taskCompletionRepository.CancelRequest(messageCopy);
            }

            // isRetry true allows one route-map refresh and resend if the first attempt fails.
            var succeeded = await SendToConnectionAsync(messageCopy, isRetry: true);

            responseChannel.Writer.TryWrite(succeeded);
        }
    }

    /// <summary>
    /// Shared body of ForwardRequest and SendRequest; one result per connection, collected in the
    /// order the connections finish.
    /// </summary>
    private async Task<IEnumerable<ConnectionMessage>> InternalSendRequest<T>(
        UnifiedMessage<T> message,
        T? body = null,
        bool isServerInitiatedRequest = false) where T : RequestBody
    {
        var connectionsMap = await GetAllConnectionsAsync(message, MessageType.Request);

        if (connectionsMap == null || !connectionsMap.Any())
        {
            return [new ConnectionMessageError(null, ConnectionMessageErrorCodeEnum.ConnectionNotFound)];
        }

        var responseChannel = Channel.CreateUnbounded<ConnectionMessage>();
        _ = Task.Run(() => SendToConnectionsAsync(connectionsMap, Iteration, responseChannel));

        var responses = new List<ConnectionMessage>();
        var enumerator = responseChannel.Reader.ReadAllAsync().GetAsyncEnumerator();
        try
        {
            while (await enumerator.MoveNextAsync())
            {
                responses.Add(enumerator.Current);
            }
        }
        finally
        {
            if(enumerator is not null)
                await enumerator.DisposeAsync();
        }

        return responses;

        async Task Iteration(RouteMapModel iteratedConnection)
        {
            var messageCopy = message.ShallowCopy();
            var destination = new MessageEndPoint
            {
                ConnectionId = iteratedConnection.ConnectionId,
                UserId = iteratedConnection.ParticipantId,
                Server = iteratedConnection.ServerId
            };
            messageCopy.Dst = destination;

            // Server-initiated requests are rewritten by the repository for the target connection,
            // and in that case body is ignored.
            if (isServerInitiatedRequest)
            {
                messageCopy = taskCompletionRepository.ConvertToServerRequest(messageCopy,
                    iteratedConnection.ConnectionId!.Value);
            }
            else if (body is not null)
            {
                messageCopy.Body = body;
            }

            // 1. Add the request to waiting list of repository for the connection.
            var taskCompletionSource = taskCompletionRepository.AddToRequestList(messageCopy,
                iteratedConnection.ConnectionId!.Value);
            // 2. Send the request message and wait for the response.
            var (isSuccess, result) = await SendRequestToConnectionAsync(messageCopy, taskCompletionSource, isRetry: true);

            // Same timeout handling as in ForwardRequestAsync: cancel event to the target, then a
            // 408 response in place of the error's message.
            if (isSuccess && result is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.TimedOut })
            {
                messageCopy.Dst ??= destination;
                await SendCancelEventLocally(messageCopy);
                result.Message = GetTimedOutMessage(messageCopy);
            }
            
            responseChannel.Writer.TryWrite(result!); // Write the response to the Channel.
        }
    }

    /// <summary>
    /// Resolves targets: a Dst.UserId means every connection of that participant; otherwise the
    /// single connection in Dst.ConnectionId, which must then be set. A connection with no route
    /// entry gives an empty sequence. A message whose type differs from the expected one throws.
    /// </summary>
    private async Task<IEnumerable<RouteMapModel>?> GetAllConnectionsAsync<T>(
        UnifiedMessage<T> message,
        MessageType expectedMessageType) where T : RequestBody
    {
        var userId = message.Dst.UserId;
        if (message.MessageType != expectedMessageType)
        {
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");
        }

        if (userId.HasValue)
        {
            return await routeMapService.GetRouteMapByParticipantIdAsync(userId.Value, default);
        }

        var routeMap = await routeMapService.GetRouteMapByConnectionIdAsync(message.Dst.ConnectionId!.Value, default);
        return routeMap is null ? Array.Empty<RouteMapModel>() : new[] { routeMap };
    }

    /// <summary>
    /// Runs every iteration concurrently and completes the writer in finally, so the reader ends
    /// even if an iteration throws. In that case the results already written are all the caller
    /// receives.
    /// </summary>
    private static async Task SendToConnectionsAsync<TResponse>(
        IEnumerable<RouteMapModel> connectionsMap,
        Func<RouteMapModel, Task> iteration,
        Channel<TResponse> responseChannel)
    {
        try
        {
            await Task.WhenAll(connectionsMap.Select(iteration));
        }
        finally
        {
            responseChannel.Writer.TryComplete();
        }
    }

    /// <summary>
    /// Sends a registered request directly when the target socket is held here, otherwise through
    /// the inter-server client. After the send, whether it worked or not, it awaits the completion
    /// source, whose result is the response or an error such as a timeout. The flag reports
    /// delivery, not the request's outcome.
    /// </summary>
    private async Task<(bool, ConnectionMessage?)> SendRequestToConnectionAsync(
        IUnifiedMessage message,
        TaskCompletionSource<ConnectionMessage> completionSource,
        bool isRetry)
    {
        if (message.MessageType != MessageType.Request)
        {
            throw new InvalidOperationException($"Message type provided is incorrect {message.MessageType}");
        }

        ArgumentNullException.ThrowIfNull(completionSource);

        if (message.Dst is null || message.Dst.ConnectionId is null)
        {
            // Without a destination connection nothing is sent and nothing is awaited.
            return (false, null);
        }

        var sendingSucceed = connectionRepository.GetConnectionByConnectionId(message.Dst.ConnectionId.Value, out var connection)
                             && connection is not null
            ? await SendLocally(message)
            : await SendToInterServerAsync(message);

        // The target connection may be routed to another server (probably because of refreshing),
        // so the route map is refreshed and the sending is tried again only once, to the server
        // the refreshed route names.
        if (!sendingSucceed && isRetry)
        {
            // Example: the first send to server A fails, the refreshed route names B, so
            // Dst.Server becomes B and the call with isRetry false sends there. A null refresh
            // keeps A, and a second failure is not retried.
            message.Dst.Server = (await routeMapService.RefreshRouteMapCache(message.Dst.ConnectionId.Value))?.ServerId ?? message.Dst.Server;
            return await SendRequestToConnectionAsync(message, completionSource, isRetry: false);
        }

        var response = await completionSource.Task;
        return (sendingSucceed, response);
    }

    /// <summary>
    /// Event and response counterpart of SendRequestToConnectionAsync: same local-or-remote choice
    /// and single refreshed retry, but it returns only whether delivery worked, with nothing to
    /// await. A request throws.
    /// </summary>
    private async Task<bool> SendToConnectionAsync(IUnifiedMessage message, bool isRetry)
    {
        if (message.MessageType == MessageType.Request)
        {
            throw new InvalidOperationException("Wrong Message Type. Only Response / Event allowed");
        }

        if (message.Dst is null || message.Dst.ConnectionId is null)
        {
            return false;
        }

        var sendingSucceed = connectionRepository.GetConnectionByConnectionId(message.Dst.ConnectionId.Value, out var connection)
                             && connection is not null
            ? await SendLocally(message)
            : await SendToInterServerAsync(message);

        if (!sendingSucceed && isRetry)
        {
            message.Dst.Server = (await routeMapService.RefreshRouteMapCache(message.Dst.ConnectionId.Value))?.ServerId ?? message.Dst.Server;
            return await SendToConnectionAsync(message, isRetry: false);
        }

        return sendingSucceed;
    }

    /// <summary>
    /// Sends the cancel event matching a call invite or room transfer to the given connection,
    /// reusing the message's Src, Dst and Id; for any other message it sends nothing and returns
    /// false.
    /// </summary>
    private static async Task<bool> SendCancelEventLocally(IUnifiedMessage message, ISignalingConnection connection)
    {
        CallInviteMessage? callInviteMessage = null;
        RoomMessage? roomMessage = null;

        if (MessageUtil.IsCallInviteMessage(message, out callInviteMessage))
        {
            await connection.Send(
                MellerexMessageHelper.GetCallCancelEventMessage(
                    message.Src,
                    message.Dst,
                    message.Id,
                    callInviteMessage!.CallId));
            return true;
        }

        if (MessageUtil.IsRoomTransferMessage(message, out roomMessage))
        {
            await connection.Send(
                MellerexMessageHelper.GetRoomTransferCancelEventMessage(
                    message.Src,
                    message.Dst,
                    message.Id,
                    roomMessage!.RoomId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Overload that first looks up the destination's local socket; returns false when that socket
    /// is not held here.
    /// </summary>
    private async Task<bool> SendCancelEventLocally(IUnifiedMessage message)
        => TryGetLocalSignalingConnection(message, out var localSignalingConnection)
           && await SendCancelEventLocally(message, localSignalingConnection);

    /// <summary>
    /// Pushes the message to the destination socket when it is held on this server; false tells
    /// callers to fall back to another route.
    /// </summary>
    private async Task<bool> SendLocally(IUnifiedMessage message)
    {
        if (!TryGetLocalSignalingConnection(message, out var localSignalingConnection))
        {
            return false;
        }

        await localSignalingConnection.Send(message);
        return true;
    }

    /// <summary>
    /// Completes a waiting request from a relayed response. The key is derived from the response
    /// and its source connection id, and the repository also gets the destination connection id and
    /// its local socket. Both Src and Dst must carry connection ids.
    /// </summary>
    private bool HandleResponseLocally(IUnifiedMessage message)
    {
        if (!TryGetLocalSignalingConnection(message, out var localSignalingConnection))
        {
            return false;
        }

        var requestRespondId = TaskCompletionRepository.GetRequestRespondId(message, message.Src.ConnectionId!.Value);
        taskCompletionRepository.HandleWaitingRequests(requestRespondId, message, message.Dst.ConnectionId!.Value, localSignalingConnection);
        return true;
    }

    /// <summary>
    /// Error response that replaces a timed-out result: status 408 with a RequestTimeout error
    /// code, keeping the request's id, name and destination.
    /// </summary>
    private static UnifiedMessage<ExceptionMessage> GetTimedOutMessage(IUnifiedMessage message)
        => MellerexMessageHelper.BuildErrorResponse(
            message.Id,
            message.MessageName,
            null,
            message.Dst,
            StatusCodes.Status408RequestTimeout,
            new ExceptionMessage
            {
                Details = "Request timeout.",
                ErrorCode = ErrorCode.RequestTimeout
            });

    /// <summary>
    /// Relays the message as JSON to the server named in Dst.Server for the destination connection.
    /// Only a reply with status code 200 counts as delivered; a null reply counts as failure.
    /// </summary>
    private async Task<bool> SendToInterServerAsync(IUnifiedMessage internalMessage)
    {
        var inJson = JsonHelper.Serialize(internalMessage);
        var response = await interMellerexMessageClient.SendByConnectionId(internalMessage.Dst.Server,
            internalMessage.Dst.ConnectionId!.Value, inJson);
        
        return response is { StatusCode: 200 };
    }
    
    /// <summary>
    /// Looks up the destination connection in this server's repository; the message must have a Dst
    /// carrying a connection id.
    /// </summary>
    private bool TryGetLocalSignalingConnection(IUnifiedMessage message, out ISignalingConnection localSignalingConnection)
        => connectionRepository.GetConnectionByConnectionId(message.Dst!.ConnectionId!.Value, out localSignalingConnection);

    #endregion
}
