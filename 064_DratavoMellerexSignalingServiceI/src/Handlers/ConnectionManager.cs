/*
 * Keeps track of the signaling connections on this server, links them to participants, and sends
 * requests and events to them, either locally or through the message router. A socket enters
 * through AddSocket, which passes each incoming message to the router. MapToUser then records the
 * connection in the connection repository, stores a route map entry carrying this server's id, and
 * announces it to remote servers. RemoveConnection reverses those entries and closes the socket.
 * After an abnormal closure it waits for the peer to reconnect before deleting the route. That
 * wait is shared with MapToUser through a per-connection CancellationTokenSource dictionary, and
 * each completed removal is reported on UserLeft.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages.Builder;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.PubSub;
using Dratavo.Mellerex.SignalingService.Implementation.Route;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;
using Dratavo.Mellerex.SignalingService.Implementation.Utils.Extensions;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

/// <summary>
/// Implements IConnectionManager on top of the repository, route map service and message router; it
/// keeps only the reconnection timers and the UserLeft subject as its own state.
/// </summary>
public class ConnectionManager : IConnectionManager
{
    /// <summary>
    /// Emits one ConnectionLeftEntity for each RemoveConnection call whose connection was mapped to
    /// a user and was still open.
    /// </summary>
    public IObservable<ConnectionLeftEntity> UserLeft => _userLeft;
    private readonly IObservable<ConnectionMessage> _messagesWithDestination;
    /// <summary>
    /// Keyed by connection id, holds the timer of a pending AwaitForReconnection wait; MapToUser
    /// cancels it when the same connection id is mapped again, which ends the wait early.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _cancellationTokenSource = new();
    private readonly Subject<ConnectionLeftEntity> _userLeft = new();
    private readonly ILogger _logger;
    private readonly IOptions<ConnectionConfiguration> _webSocketConnectionConfig;
    private readonly Func<ISocketServerWrapper, ISignalingConnection> _connectionFactory;
    private readonly IRouteMapService _routeMapService;
    private readonly ISignalingServerInfoProvider _signalingServerIdProvider;
    private readonly IConnectionRepository _connectionRepository;
    private readonly IMessageRouter _messageRouter;
    private readonly ITaskCompletionRepository _taskCompletionRepository;
    private readonly IMessagingService _messagingService;
    private readonly GetRouteByParticipantIdExecutor _getRouteByParticipantIdExecutor;

    public ConnectionManager(
        ILogger<ConnectionManager> logger,
        Func<ISocketServerWrapper, ISignalingConnection> connectionFactory,
        IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        IRouteMapService routeMapService,
        ISignalingServerInfoProvider signalingServerIdProvider,
        IConnectionRepository connectionRepository,
        IMessageRouter messageRouter,
        ITaskCompletionRepository taskCompletionRepository,
        IMessagingService messagingService,
        GetRouteByParticipantIdExecutor getRouteByParticipantIdExecutor)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _webSocketConnectionConfig = webSocketConnectionConfig;
        _connectionRepository = connectionRepository;
        // The delegate is evaluated on each call, so SignalingEvents reads the current number of
        // entries keyed by connection id rather than a value fixed at construction.
        SignalingEvents.SetActiveConnectionAccessor(() => connectionRepository.GetAllConnectionsByConnectionId().Count);
        _routeMapService = routeMapService;
        _signalingServerIdProvider = signalingServerIdProvider;
        _messageRouter = messageRouter;
        _taskCompletionRepository = taskCompletionRepository;
        _messagingService = messagingService;
        // Cached once; On<T> builds its typed filters on this stream.
        _messagesWithDestination = _messageRouter.MessageSource;
        _getRouteByParticipantIdExecutor = getRouteByParticipantIdExecutor;
        // GetServerId reads _signalingServerIdProvider, so this line must stay after that field is
        // assigned; the endpoint is the source of the events this server sends by itself.
        ServerEndpoint = new(GetServerId());
    }

    /// <inheritdoc/>
    public MessageEndPoint ServerEndpoint { get; init; }

    /// <inheritdoc />
    public IEnumerable<ISignalingConnection> GetByUserId(Guid userId)
    {
        // Returns the values of the user's connection dictionary, or an empty sequence when the
        // repository has no entry for the user.
        return _connectionRepository.GetConnectionByParticipantId(userId, out var connections)
            ? connections.Values
            : Enumerable.Empty<ISignalingConnection>();
    }

    /// <summary>
    /// Waits for the peer to reconnect and checks whether its route is now held by another server.
    /// </summary>
    /// <param name="connectionId"> The connection ID to validate.</param>
    /// <returns>A boolean indicating if the connection was restored locally or is routed to a remote server.</returns>
    private async Task<bool> HasReconnectedOrMoved(Guid connectionId)
    {
        // A true result means the connection id is present in the repository again once the wait
        // ends.
        if (await AwaitForReconnection(connectionId))
        {
            return true;
        }

        // If the peer did not come back here, it may have reconnected to another server, which
        // shows up as a route held under a different server id.
        var currentServerId = _signalingServerIdProvider.GetServerId();
        var remoteConnectionRoute = await _routeMapService.GetRouteMapByConnectionIdAsync(connectionId);
        // A missing route, or one still owned by this server, gives false, which lets
        // RemoveRouteAfterWaitingForReconnection delete the route.
        return remoteConnectionRoute != null && remoteConnectionRoute.ServerId != currentServerId;
    }

    /// <summary>
    /// Retrieves the route map for a specific user.
    /// </summary>
    /// <param name="userId">The ID of the user.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the route map for the specified user.</returns>
    private async Task<IEnumerable<RouteMapModel>> GetRouteMapsByUser(Guid userId)
    {
        return await _getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(userId);
    }

    /// <inheritdoc />
    public ISignalingConnection AddSocket(ISocketServerWrapper socket)
    {
        // The factory may return null; in that case nothing is subscribed and the caller gets an
        // exception.
        var signalingConnection = _connectionFactory.Invoke(socket);
        if (signalingConnection == null)
        {
            throw new InvalidOperationException("Failed to create connection: signalingConnection");
        }
        // Incoming messages are wired to the router before the connection is handed back to the
        // caller.
        SubscribeToIncommingMessages(signalingConnection);
        return signalingConnection;
    }

    /// <inheritdoc/>
    public async Task RemoveConnection(ISignalingConnection connection, bool normalClosure = false)
    {
        // A null connection is a no-op.
        if (connection == null)
        {
            return;
        }
        
        var userId = connection.UserId;
        var currentConnectionId = connection.ConnectionId;

        var connectionEntry = new KeyValuePair<Guid, ISignalingConnection>(currentConnectionId, connection);
        // The connection-id entry goes first, so a reconnection check made later by
        // AwaitForReconnection only finds this id if a newer connection has registered it.
        _connectionRepository.RemoveConnectionByConnectionId(connectionEntry);

        if (!userId.HasValue || !_connectionRepository.GetConnectionByParticipantId(userId.Value, out var userConnections))
        {
            // If this is a connection that hasn't registered a user|connection mapping, we don't need to wait for the client to reconnect

            if (connection.IsClosed)
            {
                // An already closed, unmapped connection needs no further work.
                return;
            }

            // With the default arguments, pending requests are cleaned up and the route is removed
            // straight away, since a null rejoin task counts as not reconnected.
            await CloseConnection(connection);
            return;
        }

        // remove user connection mapping from repo
        var currentConnection = userConnections.GetValueOrDefault(currentConnectionId, connection);

        // Removing by key and value drops the entry only if it still holds this exact connection
        // object, so a newer object stored under the same id survives.
        userConnections.TryRemove(connectionEntry);
        // Once the user's last connection is gone, the participant entry is removed, which makes
        // HasActiveConnections return false for that user.
        if (userConnections.IsEmpty)
        {
            _connectionRepository.RemoveConnectionByParticipantId(userId.Value);
        }

        // A connection that is already closed produces neither a UserLeft event nor a route
        // removal here.
        if (connection.IsClosed)
        {
            return;
        }

        // Wait for client reconnection before removing route map
        var awaitReconnectionTask = normalClosure ? null : HasReconnectedOrMoved(currentConnectionId);
        // If the user's dictionary holds a different object under this id, for example one stored
        // by a reconnect, the close is treated as an existing connection: pending requests and the
        // route are left alone. A normal closure passes no rejoin task, so its route is removed at
        // once.
        await CloseConnection(connection, currentConnection != connection, awaitReconnectionTask);

        // Subscribers get the same reconnection task that decides route removal, so they can wait
        // for the same outcome; it is null for a normal closure.
        _userLeft.OnNext(new ConnectionLeftEntity
        {
            UserId = userId,
            ConnectionId = currentConnectionId,
            NormalClosure = normalClosure,
            AwaitReconnectionTask = awaitReconnectionTask
        });
    }

    /// <inheritdoc/>
    public async Task RemoveUserConnections(Guid userId)
    {
        // No entry for the user means there is nothing to remove.
        if (!_connectionRepository.GetConnectionByParticipantId(userId, out var userConnections))
        {
            return;
        }

        // Each connection is removed concurrently with default arguments, so every one of them
        // goes through the reconnection wait.
        await Task.WhenAll(userConnections.Values.Select(c => RemoveConnection(c)));
    }

    /// <inheritdoc />
    public async Task MapToUser(Guid userId, ISignalingConnection connection)
    {
        // The repository receives a single-entry dictionary together with the connection; how it
        // combines this with an existing entry for the user is up to the repository.
        var userConnectionDict = new ConcurrentDictionary<Guid, ISignalingConnection>();
        userConnectionDict.TryAdd(connection.ConnectionId, connection);
        _connectionRepository.AddOrUpdateConnectionByParticipantId(userId, userConnectionDict, connection);
        RouteMapModel routeMapData = new RouteMapModel
        {
            ServerId = _signalingServerIdProvider.GetServerId(),
            ConnectionId = connection.ConnectionId,
            ParticipantId = userId
        };
        // The route is stored before it is announced, so remote servers that react to the event
        // can already find it.
        await _routeMapService.AddRouteMapAsync(routeMapData, true);
        await _messagingService.PublishToRemoteServersAsync(new RouteAddedEvent
        {
            sid = routeMapData.ServerId,
            pid = routeMapData.ParticipantId.Value,
            cid = routeMapData.ConnectionId.Value
        });

        // oldConnection is the object that was registered under this connection id before, if
        // there was one.
        _connectionRepository.AddOrUpdateConnectionByConnectionId(connection, out var oldConnection);

        // closes the existing connection (without route removal)
        try
        {
            // A previous, still open object with the same id is closed as an existing connection,
            // so its route and pending requests stay in place for the new one.
            if (oldConnection != null && !oldConnection.IsClosed && oldConnection != connection)
            {
                // The close is not awaited; the continuation logs only when the close task faults.
                _ = CloseConnection(oldConnection, true).ContinueWith(_ => _logger.LogFailedToRemoveOldConnection(userId, connection.ConnectionId),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        catch
        {
            // Covers exceptions thrown synchronously before a task is returned.
            _logger.LogFailedToRemoveOldConnection(userId, connection.ConnectionId);
        }

        // Remove the cancellation token for existing connection
        if (!_cancellationTokenSource.TryGetValue(connection.ConnectionId, out var cancellationToken))
        {
            return;
        }

        cancellationToken.Cancel();
        // AwaitForReconnection also removes this entry in its finally block; TryRemove tolerates
        // whichever removal runs second.
        _cancellationTokenSource.TryRemove(connection.ConnectionId, out _);
    }

    /// <inheritdoc/>
    public IObservable<ConnectionMessage> On<T>() where T : RequestBody
    {
        // Subclasses match too, so On<RequestBody> receives every message that has a body type.
        return _messagesWithDestination
            .Where(msg => msg.Message.ObjectType == typeof(T) || msg.Message.ObjectType.IsSubclassOf(typeof(T)));
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<ConnectionMessage> SendRequest<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        (MessageEndPoint? Src, MessageEndPoint? Dst) = GetRequestDstAndSrcEndPoint(message);
        // A destination connection id takes priority over a user id and yields exactly one
        // response.
        if (Dst?.ConnectionId != null)
        {
            yield return await SendRequestToConnection(message);
            yield break;
        }

        IAsyncEnumerable<ConnectionMessage> userHandshakeRequest = SendRequestToUser(message);
        // Yields nothing if no user stream was produced.
        if (userHandshakeRequest == null) yield break;
        await foreach (var response in userHandshakeRequest)
        {
            yield return response;
        }
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<ConnectionMessage> SendRequestToUser<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        (MessageEndPoint? Src, MessageEndPoint? Dst) = GetRequestDstAndSrcEndPoint(message);
        // Without a user id there is nothing to fan out to, so the stream ends empty.
        if (Dst?.UserId == null)
        {
            yield break;
        }

        var routeMaps = await _routeMapService.GetRouteMapByParticipantIdAsync(Dst.UserId.Value);
        // With no route map for the user, nothing is forwarded and the caller sees an empty
        // stream.
        if (routeMaps == null || !routeMaps.Any())
        {
            yield break;
        }

        await foreach (var response in _messageRouter.ForwardRequestAsync(message))
        {
            // When the requester's own connection answers with UserLoggedOutWithSimilarDeviceName,
            // a cancel event is sent for the request; the error is still yielded afterwards.
            if (response is ConnectionMessageError error &&
                error.ErrorCode == ConnectionMessageErrorCodeEnum.UserLoggedOutWithSimilarDeviceName &&
                message.Src?.ConnectionId != null &&
                response.Connection?.ConnectionId == message.Src.ConnectionId)
            {
                await _messageRouter.SendCancelEvent(message);
            }

            yield return response;
        }
    }

    /// <inheritdoc/>
    public async Task<ConnectionMessage?> ForwardRequestToConnection<T>(UnifiedMessage<T> message, T? body = default,
        int timeOutMillis = -1) where T : RequestBody
    {
        (MessageEndPoint? Src, MessageEndPoint? Dst) = GetRequestDstAndSrcEndPoint(message);
        if (Dst?.ConnectionId != null)
        {
            // This clears UserId on the caller's own Dst, leaving the connection id as the only
            // target.
            message.Dst.UserId = null;
            return (await _messageRouter.ForwardRequest(message, body)).First();
        }

        // Reached only when there is no connection id; a warning is logged and null is returned.
        _logger.LogConnectionNotFound(LogLevel.Warning, Dst?.UserId ?? Dst?.ConnectionId);
        return null;
    }

    /// <inheritdoc/>
    public async Task<ConnectionMessage?> SendRequestToConnection<T>(UnifiedMessage<T> request) where T : RequestBody
    {
        if (request.Dst.ConnectionId == null)
        {
            // The exception text includes the destination endpoint.
            throw new Exception($"Unable to find connection for the target peer: {request.Dst}");
        }

        // if connectionId is present, we forward the request to that server
        request.Dst = MessageEndPoint.CreateCopy(request.Dst);
        request.Dst.UserId = null;
        return (await _messageRouter.SendRequest(request)).First();
    }

    /// <inheritdoc/>
    public async Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, T? body = default)
        where T : RequestBody
    {
        if (message.Dst.ConnectionId != null)
        {
            message.Dst.UserId = null;
            // Unlike the overload below, this clears UserId on the message's own Dst; the first
            // router result is returned.
            return (await _messageRouter.ForwardEvent(message, body)).First();
        }

        _logger.LogUserNotFoundInMap(LogLevel.Warning, message.Dst.UserId ?? message.Dst.ConnectionId);
        return false;
    }

    /// <inheritdoc/>
    public async Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, MessageEndPoint? dst, T? body = default)
        where T : RequestBody
    {
        // A destination without a connection id reports false, and nothing is sent.
        if (dst == null || dst.ConnectionId == null)
        {
            //edge case: dst endpoint doesn't contain connectionId
            return false;
        }

        message.Dst = MessageEndPoint.CreateCopy(dst);
        message.Dst.UserId = null;
        return (await _messageRouter.ForwardEvent(message, body)).First();
    }

    /// <inheritdoc/>
    public async Task SendEventToPeerAsyncByConnectionId<T>(string messageName, MessageEndPoint? src,
        MessageEndPoint dst, T? body) where T : RequestBody
    {
        // Without a connection id the event is dropped and no error is raised.
        if (dst == null || dst.ConnectionId == null)
        {
            //edge case: dst endpoint doesn't contain connectionId
            return;
        }

        // The message is built from CreateCopy results of src and dst before UserId is cleared.
        UnifiedMessage<T> message =
            MellerexMessageHelper.GetEventMessage(messageName, MessageEndPoint.CreateCopy(src),
                MessageEndPoint.CreateCopy(dst), body);
        message.Dst.UserId = null;
        await _messageRouter.ForwardEvent(message, body);
    }

    /// <inheritdoc/>
    public async Task SendEventToPeerAsyncByConnectionId<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        // Unpacks the message and sends it through the connection-id overload.
        await SendEventToPeerAsyncByConnectionId(message.MessageName, message.Src, message.Dst, message.Body);
    }

    /// <inheritdoc/>
    public async Task<List<IUnifiedMessage>> GetRequestsByUserId(Guid userId)
    {
        // The user's route maps are looked up, and the pending requests registered under each
        // mapped connection id are collected.
        IEnumerable<RouteMapModel> maps = await _routeMapService.GetRouteMapByParticipantIdAsync(userId);
        List<IUnifiedMessage> messages = new();
        foreach (var map in maps.Where((e) => e.ConnectionId.HasValue))
        {
            var allMessages = _taskCompletionRepository.GetPendingRequests(map.ConnectionId!.Value).Values.ToList();
            messages.AddRange(allMessages);
        }

        // A request pending on several connections appears once: entries with the same Id and
        // MessageName are merged, and the first one found is kept.
        var result = messages.DistinctBy((req) => new { req.Id, req.MessageName }).ToList();
        return result;
    }

    /// <inheritdoc/>
    public async Task SendEventToPeerAsyncByUserId<T>(UnifiedMessage<T> message, Guid dst, T? body = default,
        Guid? excludeConnectionId = null) where T : RequestBody
    {
        // The destination starts as the user endpoint, so the message can be forwarded once for
        // all of the user's connections.
        message.Dst = new MessageEndPoint(dst) { UserId = dst };
        if (excludeConnectionId == null)
        {
            // Without an exclusion, a single forward addressed by user id is enough.
            await _messageRouter.ForwardEvent(message, body);
            return;
        }

        var connections = await GetRouteMapsByUser(dst);
        // Example: routes for c1, c2 and c3 with c2 excluded leave c1 and c3, so two events are
        // sent, one per connection id.
        connections = connections.Where(map => !map.ConnectionId!.Value.Equals(excludeConnectionId.Value));
        foreach (var connection in connections)
        {
            // Each iteration sets ConnectionId on the same Dst object, which is safe only because
            // each send is awaited before the next iteration changes it.
            message.Dst.ConnectionId = connection.ConnectionId;
            await SendEventToPeerAsyncByConnectionId(message.MessageName, message.Src, message.Dst, body ?? message.Body);
        }
    }

    /// <inheritdoc/>
    public async Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, T? body = default,
        Guid? excludeConnectionId = null) where T : RequestBody
    {
        // Events sent without an explicit source carry this server's endpoint.
        await SendEventToPeersAsyncByUserId(messageType, userIds, ServerEndpoint, body, excludeConnectionId);
    }

    /// <inheritdoc/>
    public async Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, MessageEndPoint src, T? body = default,
        Guid? excludeConnectionId = null) where T : RequestBody
    {
        List<Task> tasks = new();
        foreach (var userId in userIds)
        {
            // A new message is built for each user because SendEventToPeerAsyncByUserId overwrites
            // Dst.
            var message = UnifiedMessageBuilder.Instance
                .SetupHeader()
                .SetupEventPayload(messageType, src)
                .SetupContent(body)
                .Build<T>();
            tasks.Add(SendEventToPeerAsyncByUserId(message, userId, body, excludeConnectionId));
        }

        // Sends to all users concurrently and completes once all of them have finished.
        await Task.WhenAll(tasks);
    }

    /// <inheritdoc/>
    public async Task SendEventToLocalPeersByConnectionIdAsync<T>(string messageType, IEnumerable<Guid> connectionIds, T? body = default)
        where T : RequestBody
    {
        List<Task> tasks = new();
        foreach (Guid connectionId in connectionIds)
        {
            // Each local connection gets its own message, addressed only by its connection id and
            // sent from this server's endpoint.
            UnifiedMessage<T> message = UnifiedMessageBuilder.Instance
                .SetupHeader()
                .SetupEventPayload(messageType, ServerEndpoint, new() { ConnectionId = connectionId })
                .SetupContent(body)
                .Build<T>();
            tasks.Add(_messageRouter.SendEventLocally(message));
        }

        await Task.WhenAll(tasks);
    }

    /// <inheritdoc/>
    public async Task SendEventToLocalPeersAsync<T>(string messageType,
        T? body = default) where T : RequestBody
    {
        // The filter accepts every connection, so every open local connection receives the event.
        await SendEventToFilteredLocalPeersAsync(messageType, _ => Task.FromResult(true), body);
    }

    /// <inheritdoc/>
    public async Task SendEventToFilteredLocalPeersAsync<T>(string messageType, Func<ISignalingConnection, Task<bool>> filterFunc, T? body = default) where T : RequestBody
    {
        // A single message is shared by every connection because Dst is never set per recipient
        // here.
        var msg = UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload(messageType, ServerEndpoint)
            .SetupContent(body)
            .Build<T>();
        List<Task> tasks = new List<Task>();
        // Walks all connections registered by connection id; closed ones and those the filter
        // rejects are skipped in SendEventToFilteredConnection.
        foreach (var item in _connectionRepository.GetAllConnectionsByConnectionId())
        {
            tasks.Add(SendEventToFilteredConnection(item.Value, msg, filterFunc));
        }

        await Task.WhenAll(tasks);
    }

    /// <inheritdoc/>
    public async Task SendEventToPeersAsync<T>(string messageType, T? body = default) where T : RequestBody
    {
        List<Task> tasks = new();
        // Covers every route the route map service returns, not only local connections, with one
        // message per route addressed by connection id.
        IEnumerable<RouteMapModel> maps = await _routeMapService.GetAllRouteMapAsync();
        foreach (var item in maps)
        {
            var message = UnifiedMessageBuilder.Instance
                .SetupHeader()
                .SetupEventPayload(messageType, ServerEndpoint)
                .SetupContent(body)
                .Build<T>();
            message.Dst = new MessageEndPoint { ConnectionId = item.ConnectionId };
            tasks.Add(_messageRouter.SendEvent(message));
        }

        await Task.WhenAll(tasks);
    }

    /// <inheritdoc/>
    public async Task SendEventToPeerAsyncByUserId<T>(string messageName, Guid? src, Guid dst, T? body)
        where T : RequestBody
    {
        // The plain Guids are wrapped into endpoints through the MessageEndPoint constructor.
        UnifiedMessage<T> message = MellerexMessageHelper.GetEventMessage(messageName, new(src), new(dst), body);

        await _messageRouter.ForwardEvent(message, body);
    }

    /// <inheritdoc/>
    public int GetOnlineConnectionNumber(Guid userId)
    {
        // The boolean result is ignored; when there is no entry, connections is null and the count
        // is 0.
        _connectionRepository.GetConnectionByParticipantId(userId, out var connections);
        return connections?.Count ?? 0;
    }

    /// <inheritdoc/>
    public bool HasActiveConnections(Guid userId)
    {
        // True while a participant entry exists; RemoveConnection drops that entry once the user's
        // last connection is removed.
        return _connectionRepository.GetAllConnectionsByParticipants().ContainsKey(userId);
    }

    /// <inheritdoc/>
    public string GetServerId()
    {
        return _signalingServerIdProvider.GetServerId();
    }

    /// <summary>
    /// Subscribe to incoming messages from user connection
    /// </summary>
    /// <param name="connection">user connection to subscribe to</param>
    private void SubscribeToIncommingMessages(ISignalingConnection connection)
    {
        // Every message from the connection goes to the router for local handling.
        connection.UnifiedMessages.Subscribe(message =>
        {
            // Exceptions from the router are passed to the handler, which logs them.
            SafeOperation.ExecuteSafe(() => _messageRouter.HandleLocalServerMessage(connection, message),
                (ex) => { _logger.LogErrorEmittingMessage(ex); });
        });
    }

    /// <summary>
    /// Wait for connection reconnecting (calls triggered by the peer itself)
    /// </summary>
    /// <param name="connectionId">the old connection id</param>
    /// <returns>true if the connection id is known locally again after the wait</returns>
    private async Task<bool> AwaitForReconnection(Guid connectionId)
    {
        // A new timer per wait replaces any earlier one stored under the same id, so MapToUser can
        // cancel only the latest wait.
        var awaitReconnectionTimer = new CancellationTokenSource();

        _cancellationTokenSource[connectionId] = awaitReconnectionTimer;
        try
        {
            // Defaults to 5 seconds; with TimeOutOnDisconnectInSec set to 10, for example, the
            // wait lasts 10 seconds.
            var awaitReconnectionTime = TimeSpan.FromSeconds(5);
            if (_webSocketConnectionConfig.Value?.TimeOutOnDisconnectInSec != null)
            {
                awaitReconnectionTime =
                    TimeSpan.FromSeconds(_webSocketConnectionConfig.Value.TimeOutOnDisconnectInSec.Value);
            }

            // Cancellation by MapToUser ends the delay early with a TaskCanceledException, which
            // is logged at debug level below.
            await Task.Delay(awaitReconnectionTime, awaitReconnectionTimer.Token);
        }
        catch (TaskCanceledException) when (awaitReconnectionTimer.Token.IsCancellationRequested)
        {
            _logger.LogTimerForDisconnectionCancelled(LogLevel.Debug);
        }
        catch (Exception e)
        {
            _logger.LogErrorDelayingConnectionChecks(e);
        }
        finally
        {
            // The timer entry is dropped whether the wait finished, was cancelled or failed.
            _cancellationTokenSource.TryRemove(connectionId, out _);
        }

        // either the new connection will have been loaded and this will be true, or it will be false
        return _connectionRepository.GetAllConnectionsByConnectionId().ContainsKey(connectionId);
    }

    /// <summary>
    /// Returns the message's source and destination as a named tuple.
    /// </summary>
    private static (MessageEndPoint? Src, MessageEndPoint? Dst) GetRequestDstAndSrcEndPoint<T>(
        UnifiedMessage<T> message)
        where T : RequestBody =>
        new(message.Src, message.Dst);

    /// <summary>
    /// With existingConnection false, pending requests are cleaned up and route removal is started
    /// in the background. The route removal is not awaited, so closing the socket does not wait out
    /// the reconnection timer.
    /// </summary>
    private async Task CloseConnection(ISignalingConnection connection, bool existingConnection = false, Task<bool>? rejoinTask = null)
    {
        var connectionId = connection.ConnectionId;
        var userId = connection.UserId;
        var serverId = _signalingServerIdProvider.GetServerId();
        if (!existingConnection)
        {
            _taskCompletionRepository.CleanConnectionMessages(connection);
            _ = RemoveRouteAfterWaitingForReconnection(connectionId, userId, serverId, rejoinTask);
        }

        // The request id mapping is cleared only after CloseAsync completes; if the close throws,
        // this step is skipped.
        await connection.CloseAsync();

        // After a successful closure, the connection has ended.
        _taskCompletionRepository.ClearServerConnectionRequestIdMapping(connectionId);
    }

    private async Task RemoveRouteAfterWaitingForReconnection(Guid connectionId, Guid? participantId,
        string serverId, Task<bool>? awaitReconnectTask = null)
    {
        // No task counts as not reconnected, so the route is removed immediately.
        awaitReconnectTask ??= Task.FromResult(false);
        if (await awaitReconnectTask)
        {
            // If connection is restored, skip route deletion (new route will be published by MapToUser).
            return;
        }
        // The route is deleted here first, and the removal is then published to remote servers.
        await _routeMapService.RemoveRouteMapAsync(connectionId, participantId, serverId, true);
        await _messagingService.PublishToRemoteServersAsync(new RouteRemovedEvent() { cid = connectionId, pid = participantId, sid = serverId });
    }

    private static async Task SendEventToFilteredConnection(ISignalingConnection connection, IUnifiedMessage message, Func<ISignalingConnection, Task<bool>> filterFunc)
    {
        // Closed connections are skipped, and so is every connection when no filter is given.
        if (connection.IsClosed || filterFunc == null)
            return;

        // The filter is awaited separately for each connection, and the message is sent only when
        // it returns true.
        if (await filterFunc.Invoke(connection))
        {
            await connection.Send(message);
        }
    }
}
