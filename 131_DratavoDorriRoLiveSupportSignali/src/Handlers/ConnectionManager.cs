/*
 * Tracks the websocket signaling connections held by this server, links them to participants, and
 * sends requests and events through a message router. A connection enters through AddSocket, which
 * routes every message it emits, and MapToUser then records it in the connection repository and
 * the shared route map and notifies remote servers. RemoveConnection takes a connection out of
 * both repository indexes and closes it. Unless the closure was normal, route removal waits a
 * configured grace period for the same connection id to come back, which MapToUser can cut short.
 * The send methods address a single connection id, a user resolved through the route map, local
 * connections, or every known route.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages.Builder;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

public class ConnectionManager : IConnectionManager
{
    /// <summary>
    /// Inbound messages from the router, taken once in the constructor; On&lt;T&gt; filters this
    /// stream by body type.
    /// </summary>
    private readonly IObservable<ConnectionMessage> messageSource;
    /// <summary>
    /// Emits from RemoveConnection only when the removed connection was still open and mapped to a
    /// user.
    /// </summary>
    private readonly Subject<ConnectionLeftEntity> userLeftSubject = new();
    /// <summary>
    /// Keyed by connection id, holding the token that ends a pending reconnection wait.
    /// AwaitReconnection adds the entry, and MapToUser cancels it when the same connection id is
    /// mapped again.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> delayRemovingConnection = new();
    private readonly ILogger logger;
    private readonly IOptions<ConnectionConfiguration> webSocketConnectionConfig;
    private readonly Func<ISocketServerWrapper, ISignalingConnection> connectionFactory;
    private readonly IRouteMapService routeMapService;
    private readonly ISignalingServerInfoProvider signalingServerIdProvider;
    private readonly IConnectionRepository connectionRepository;
    private readonly IMessageRouter messageRouter;
    private readonly ITaskCompletionRepository taskCompletionRepository;
    private readonly IMessagingService messagingService;
    private readonly GetRouteByParticipantIdExecutor getRouteByParticipantIdExecutor;

    public IObservable<ConnectionLeftEntity> UserLeft
        => userLeftSubject;

    public MessageEndPoint ServerEndpoint { get; init; }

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
        this.logger = logger;
        this.connectionFactory = connectionFactory;
        this.webSocketConnectionConfig = webSocketConnectionConfig;
        this.connectionRepository = connectionRepository;
        // The callback reads the repository count each time it is invoked, so the reported number
        // of active connections follows live state rather than the count at construction.
        SignalingEvents.SetActiveConnectionAccessor(() => this.connectionRepository.GetAllConnectionsByConnectionId()
            .Count);
        this.routeMapService = routeMapService;
        this.signalingServerIdProvider = signalingServerIdProvider;
        this.messageRouter = messageRouter;
        this.taskCompletionRepository = taskCompletionRepository;
        this.messagingService = messagingService;
        this.messageSource = this.messageRouter.MessageSource;
        this.getRouteByParticipantIdExecutor = getRouteByParticipantIdExecutor;
        // The endpoint carries only this server's id and is the source of events that the server
        // itself originates.
        ServerEndpoint = new MessageEndPoint(GetServerId(), null, null);
    }

    /// <summary>
    ///     Search the connection objects that are used with the other end of the websocket.
    /// </summary>    
    /// <returns>Connection objects or an empty sequence.</returns>
    public IEnumerable<ISignalingConnection> GetByUserId(Guid userId)
    {
        // An unknown user yields an empty array rather than null, so callers can enumerate the
        // result directly.
        if (!connectionRepository.GetConnectionByParticipantId(userId, out var existingConnections))
        {
            return [];
        }

        return existingConnections.Values;
    }

    /// <summary>
    /// Retrieves the route maps of all connections of the user
    /// </summary>
    private async Task<IEnumerable<RouteMapModel>> GetUserConnections(Guid userId)
        => await getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(userId);

    /// <summary>
    ///     Add websocket server connection to signaling service.
    /// </summary>
    /// <param name="socket">Websocket server connection.</param>
    public ISignalingConnection AddSocket(ISocketServerWrapper socket)
    {
        var signalingConnection = connectionFactory(socket);
        // The factory may return null, which is turned into an exception here.
        if (signalingConnection is null)
        {
            throw new InvalidOperationException("Failed to create connection: signalingConnection");
        }

        // Subscribing before the connection is returned means every message it emits reaches the
        // message router.
        HandleLocalMessage(signalingConnection);

        return signalingConnection;
    }

    /// <summary>
    ///     Remove websocket server connection from signaling service.
    /// </summary>
    /// <param name="connection">Websocket server connection.</param>
    public async Task RemoveConnection(ISignalingConnection connection, bool normalClosure = false)
    {
        if (connection == null)
        {
            return;
        }

        // The ids are read before any removal, because CloseConnection and the UserLeft event
        // still need them afterwards.
        Guid? userId = connection.UserId;
        Guid connectionId = connection.ConnectionId;
        // The id is paired with this instance so that the per-user TryRemove below drops the entry
        // only while it still holds this same object, not a newer connection stored under the same
        // id.
        var connectionEntry = new KeyValuePair<Guid, ISignalingConnection>(connectionId, connection);

        // Remove connection by ConnectionId first.
        connectionRepository.RemoveConnectionByConnectionId(connectionEntry);

        // Check whether the connection is mapped to a user.
        if (!userId.HasValue || !connectionRepository.GetConnectionByParticipantId(userId.Value, out var existingConnections))
        {
            // With no user mapping, an open connection is closed with existingConnection false and
            // no reconnect task, so its pending messages are cleared and its route removal starts
            // at once. No UserLeft event is emitted on this path.
            var isClosed = connection.IsClosed;
            if (!isClosed)
            {
                await CloseConnection(connection, false);
            }

            return;
        }

        // This is the instance the user's map holds under this id, or the connection itself when
        // there is none. If it is a different object, the id has already been taken over, and
        // CloseConnection is told to leave the route and pending messages alone.
        var existingConnection = existingConnections.GetValueOrDefault(connectionId, connection);

        // We delete the connection, and if it's the last one (means the dictionary is empty)
        // We also delete the user from the user connections map.
        existingConnections.TryRemove(connectionEntry);
        // Another thread may add a connection between TryRemove and this check; the repository
        // removes the user entry only while it is still empty, so a refilled entry stays.
        if (existingConnections.IsEmpty)
        {
            connectionRepository.RemoveConnectionByParticipantId(userId.Value);
        }

        // We publish the user left event after removing the connection from collections maps 
        // So upcoming peers won't see these connections
        if (!connection.IsClosed)
        {
            // A normal closure gets no reconnection wait, so the route is removed right away.
            // Otherwise IsReconnected starts the grace-period timer here, before the socket is
            // closed.
            Task<bool>? awaitReconnectionTask = null;
            if (!normalClosure)
            {
                awaitReconnectionTask = IsReconnected(connectionId);
            }

            // The same reconnect task is passed on, so route removal waits for the outcome of the
            // grace period.
            await CloseConnection(connection, existingConnection != connection, awaitReconnectionTask);

            // Subscribers receive the same reconnect task and can await the single outcome instead
            // of starting their own wait.
            userLeftSubject.OnNext(new ConnectionLeftEntity
            {
                UserId = userId,
                ConnectionId = connectionId,
                NormalClosure = normalClosure,
                AwaitReconnectionTask = awaitReconnectionTask
            });
        }
    }

    /// <summary>
    ///     Remove all websocket server user connections from signaling service.
    /// </summary>
    /// <param name="userId">User whose connections are removed.</param>
    public async Task RemoveUserConnections(Guid userId)
    {
        if (!connectionRepository.GetConnectionByParticipantId(userId, out var existingConnections))
        {
            return;
        }

        // The removals run concurrently with normalClosure false, so each connection that is still
        // open starts its own reconnection wait.
        await Task.WhenAll(existingConnections.Values.Select(conn => RemoveConnection(conn)));
    }

    //when the 2nd connection comes, we remove the 1st connection
    public async Task MapToUser(Guid userId, ISignalingConnection connection)
    {
        // A fresh dictionary holding only this connection is handed over. How it merges with an
        // existing entry for the user is decided by AddOrUpdateConnectionByParticipantId.
        var userConnections = new ConcurrentDictionary<Guid, ISignalingConnection>();
        userConnections.TryAdd(connection.ConnectionId, connection);

        // Update user connections map with current user ws connection
        connectionRepository.AddOrUpdateConnectionByParticipantId(userId, userConnections, connection);

        // Update user route data in other services
        var routeMapData = new RouteMapModel
        {
            ServerId = signalingServerIdProvider.GetServerId(),
            ConnectionId = connection.ConnectionId,
            ParticipantId = userId
        };

        // The route is stored before RouteAddedEvent is published, so a remote server that reacts
        // to the event can already find it.
        await routeMapService.AddRouteMapAsync(routeMapData);

        await messagingService.PublishToRemoteServersAsync(new RouteAddedEvent
        {
            Sid = routeMapData.ServerId,
            Pid = routeMapData.ParticipantId.Value,
            Cid = routeMapData.ConnectionId.Value
        });

        // Close old connections.
        connectionRepository.AddOrUpdateConnectionByConnectionId(connection, out var oldConnection);
        // oldConnection is whatever was registered under this connection id before this call.
        try
        {
            // The previous holder of the id is closed only when it is still open and is a
            // different object from the connection being mapped.
            if (oldConnection is not null && !oldConnection.IsClosed && oldConnection != connection)
            {
                // Not awaited, so the old socket's close does not hold up this connection or the
                // cancelling of its removal below; a failed close is logged when it ends. The flag
                // true keeps CloseConnection from removing the route that was just added.
                _ = CloseConnection(oldConnection, true).ContinueWith(
                    _ => ConnectionManagerLog.LogFailedToRemoveOldConnection(logger, userId, connection.ConnectionId),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        catch
        {
            // This catches an exception thrown synchronously while starting the close. Failures
            // after that are logged by the continuation instead.
            ConnectionManagerLog.LogFailedToRemoveOldConnection(logger, userId, connection.ConnectionId);
        }

        // Cancel connection removal event
        if (delayRemovingConnection.TryGetValue(connection.ConnectionId, out var cancellationTokenSource))
        {
            // Cancelling makes Task.Delay in AwaitReconnection throw. That wait then finds this id
            // in the repository again and returns true, so the pending route removal is skipped
            // and the route just added is kept.
            cancellationTokenSource.Cancel();
            // AwaitReconnection also removes the entry in its finally block, so whichever removal
            // comes second finds nothing to do.
            delayRemovingConnection.TryRemove(connection.ConnectionId, out _);
        }
    }

    /// <summary>
    ///     Subscribe to incoming messages of specified type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public IObservable<ConnectionMessage> On<T>()
        where T : RequestBody
    {
        // A message matches its exact type or any subclass. For example, On<RequestBody>()
        // receives every message whose body type derives from RequestBody.
        return messageSource.Where(msg => msg.Message.ObjectType == typeof(T)
                                          || msg.Message.ObjectType.IsSubclassOf(typeof(T)));
    }

    /// <summary>
    ///     Send a request and receive a response.
    /// </summary>
    /// <param name="message"></param>
    /// <typeparam name="T"></typeparam>
    public async IAsyncEnumerable<ConnectionMessage> SendRequest<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        var (src, dst) = new Tuple<MessageEndPoint, MessageEndPoint>(message.Src, message.Dst);

        // With a connection id there is exactly one target and one response. Without one, the
        // request fans out to all of the user's connections.
        if (dst.ConnectionId != null)
        {
            yield return await SendRequestToConnection(message);
            yield break;
        }

        await foreach (var response in SendRequestToUser(message))
        {
            yield return response;
        }
    }

    /// <summary>
    ///     Send a request to all connections of the user specified in the dst part of the message.
    /// </summary>
    /// <param name="message"></param>
    /// <typeparam name="T"></typeparam>
    public async IAsyncEnumerable<ConnectionMessage> SendRequestToUser<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        var (_, dst) = new Tuple<MessageEndPoint, MessageEndPoint>(message.Src, message.Dst);

        // With no target user, a single null element is yielded instead of an empty sequence, so
        // callers must check the element for null.
        if (dst.UserId == null)
        {
            yield return null!;
            yield break;
        }

        // The route map is only checked to confirm that the user has a connection somewhere. The
        // router performs the actual forwarding.
        var userConnections = await routeMapService.GetRouteMapByParticipantIdAsync(dst.UserId.Value);
        if (userConnections == null || !userConnections.Any())
        {
            yield return null!;
            yield break;
        }

        await foreach (var response in messageRouter.ForwardRequestAsync(message))
        {
            // When a timeout error comes back for the connection that sent the request, a cancel
            // event is sent for the message. The error is still yielded to the caller.
            if (response is ConnectionMessageError { ErrorCode: ConnectionMessageErrorCodeEnum.Timeout }
                && message.Src?.ConnectionId != null
                && response.Connection?.ConnectionId == message.Src.ConnectionId)
            {
                await messageRouter.SendCancelEvent(message);
            }

            yield return response;
        }
    }

    public async Task<ConnectionMessage?> ForwardRequestToConnection<T>(UnifiedMessage<T> message, T? body = null, int timeOutMillis = -1) where T : RequestBody
    {
        var (_, dst) = new Tuple<MessageEndPoint, MessageEndPoint>(message.Src, message.Dst);

        // This clears UserId on the caller's own Dst object in place, so the router addresses the
        // connection alone. Only the first router result is returned.
        if (dst.ConnectionId != null)
        {
            message.Dst.UserId = null;
            return (await messageRouter.ForwardRequest(message, body)).First();
        }

        // No connection id means nothing is forwarded. UserId is logged when present, otherwise
        // the null connection id.
        ConnectionManagerLog.LogConnectionNotFound(logger, LogLevel.Error, dst.UserId ?? dst.ConnectionId);
        return null;
    }

    public async Task<ConnectionMessage> SendRequestToConnection<T>(UnifiedMessage<T> request)
        where T : RequestBody
    {
        // Find a connection from a map between user & connections
        if (request.Dst.ConnectionId == null)
        {
            // Unlike the forwarding variants, this throws instead of returning null or false.
            throw new Exception($"Unable to find connection for the target peer: {request.Dst}");
        }

        // The endpoint is copied first, so clearing UserId does not alter the endpoint object the
        // caller passed in.
        request.Dst = MessageEndPoint.CreateCopy(request.Dst);
        request.Dst.UserId = null;
        return (await messageRouter.SendRequest(request)).First();
    }

    public async Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, T? body = null) where T : RequestBody
    {
        // Find a connection from a map between user & connections
        if (message.Dst.ConnectionId != null)
        {
            // This mutates the caller's Dst in place, unlike the overload below, which copies it.
            message.Dst.UserId = null;
            return (await messageRouter.ForwardEvent(message, body)).First();
        }

        ConnectionManagerLog.LogUserNotFoundInMap(logger, LogLevel.Error, message.Dst.UserId ?? message.Dst.ConnectionId);
        return false;
    }

    public async Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, MessageEndPoint dst, T? body = null) where T : RequestBody
    {
        // Find a connection from a map between user & connections
        if (dst == null || dst.ConnectionId == null)
        {
            // A missing endpoint or connection id returns false without logging.
            return false;
        }

        // The given endpoint is copied before UserId is cleared, so the caller's dst object stays
        // unchanged.
        message.Dst = MessageEndPoint.CreateCopy(dst);
        message.Dst.UserId = null;
        return (await messageRouter.ForwardEvent(message, body)).First();
    }


    /// <summary>
    ///     To Send an event to a specific connection specified in the dst endpoint.
    ///     This method has full control over the message flow.
    /// </summary>
    /// <param name="messageName"></param>
    /// <param name="src"></param>
    /// <param name="dst"></param>
    /// <param name="body"></param>
    /// <typeparam name="T"></typeparam>
    public async Task SendEventToPeerAsyncByConnectionId<T>(string messageName, MessageEndPoint src, MessageEndPoint dst, T? body) where T : RequestBody
    {
        // Find a connection from a map between user & connections
        if (dst == null || dst.ConnectionId == null)
        {
            // Without a target connection id, nothing is sent and no error is raised.
            return;
        }

        // Both endpoints are copied, so clearing UserId here and later reuse of the caller's
        // endpoints do not affect each other.
        var message = MellerexMessageHelper.GetEventMessage(messageName, MessageEndPoint.CreateCopy(src), MessageEndPoint.CreateCopy(dst), body);
        message.Dst.UserId = null;
        await messageRouter.ForwardEvent(message, body);
    }

    public async Task SendEventToPeerAsyncByConnectionId<T>(UnifiedMessage<T> message) where T : RequestBody
    {
        // The message's own body is sent, and no separate body can be supplied.
        await this.SendEventToPeerAsyncByConnectionId(
            message.MessageName,
            message.Src,
            message.Dst,
            message.Body);
    }

    public async Task<List<IUnifiedMessage>> GetRequestsByUserId(Guid userId)
    {
        // Routes are read from the shared route map, but pending requests are looked up in this
        // server's task-completion repository for each routed connection id.
        var userConnections = await routeMapService.GetRouteMapByParticipantIdAsync(userId);

        var requests = new List<IUnifiedMessage>();
        // Routes without a connection id are skipped.
        foreach (var connection in userConnections.Where(userConnection => userConnection.ConnectionId.HasValue))
        {
            var userRequests = taskCompletionRepository.GetPendingRequests(connection.ConnectionId!.Value).Values.ToList();
            requests.AddRange(userRequests);
        }

        // Duplicates are dropped by Id and MessageName. A request pending on two of the user's
        // connections therefore appears once.
        return requests
            .DistinctBy(req => new { req.Id, req.MessageName })
            .ToList();
    }

    public async Task SendEventToPeerAsyncByUserId<T>(
        UnifiedMessage<T> message,
        Guid dst,
        T? body = null,
        Guid? excludeConnectionId = null) where T : RequestBody
    {
        // The caller's message gets a new Dst that targets the user.
        message.Dst = new MessageEndPoint(dst)
        {
            UserId = dst
        };

        // Without an exclusion, a single ForwardEvent addressed to the user is sent, and the
        // router decides which connections receive it.
        if (!excludeConnectionId.HasValue)
        {
            await messageRouter.ForwardEvent(message, body);
            return;
        }

        // With an exclusion, the user's routes are fetched and sent to one by one. For example,
        // connections A, B and C with B excluded give two events, to A and C.
        var userConnections = await GetUserConnections(dst);
        userConnections = userConnections.Where(map => !map.ConnectionId!.Value.Equals(excludeConnectionId!.Value));
        foreach (var userConnection in userConnections)
        {
            // The same Dst object is reused with a new ConnectionId on each pass.
            // SendEventToPeerAsyncByConnectionId copies the endpoints, so each send keeps its own
            // target.
            message.Dst.ConnectionId = userConnection.ConnectionId;
            await this.SendEventToPeerAsyncByConnectionId(
                message.MessageName,
                message.Src,
                message.Dst,
                body ?? message.Body);
        }
    }

    public async Task SendEventToPeersAsyncByUserId<T>(
        string messageType,
        IEnumerable<Guid> userIds,
        T? body = null,
        Guid? excludeConnectionId = null) where T : RequestBody
    {
        // Events sent through this overload name the server itself as their source.
        await SendEventToUsersAsync(messageType, userIds, body, ServerEndpoint, excludeConnectionId);
    }

    public async Task SendEventToPeersAsyncByUserId<T>(
        string messageType,
        IEnumerable<Guid> userIds,
        MessageEndPoint src,
        T? body = null,
        Guid? excludeConnectionId = null) where T : RequestBody
    {
        await SendEventToUsersAsync(messageType, userIds, body, src, excludeConnectionId);
    }

    private async Task SendEventToUsersAsync<T>(
        string messageType,
        IEnumerable<Guid> userIds,
        T? body,
        MessageEndPoint src,
        Guid? excludeConnectionId) where T : RequestBody
    {
        var tasks = new List<Task>();
        foreach (var userId in userIds)
        {
            // Each user gets its own message, as SendEventToPeerAsyncByUserId overwrites its Dst.
            var message = UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload(messageType, src)
                .SetupContent(body)
                .Build<T>();
            // The user sends run concurrently and are awaited together below. The body is also
            // passed separately, for the connection-by-connection path.
            tasks.Add(SendEventToPeerAsyncByUserId(message, userId, body, excludeConnectionId));
        }

        await Task.WhenAll(tasks);
    }

    public async Task SendEventToLocalPeersByConnectionIdAsync<T>(string messageType, IEnumerable<Guid> connectionIds, T? body = null) where T : RequestBody
    {
        var messages = new List<Task>();
        foreach (var connectionId in connectionIds)
        {
            // Each connection gets its own message whose destination carries only that connection
            // id.
            var message = UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload(messageType, ServerEndpoint,
                    new MessageEndPoint { ConnectionId = connectionId })
                .SetupContent(body)
                .Build<T>();

            // Each message is delivered through the router's local send rather than ForwardEvent.
            messages.Add(this.messageRouter.SendEventLocally(message));
        }

        await Task.WhenAll(messages);
    }

    public async Task SendEventToLocalPeersAsync<T>(string messageType, T? body = null) where T : RequestBody
    {
        // A filter that always passes sends the event to every open local connection.
        await SendEventToFilteredLocalPeersAsync(messageType, _ => Task.FromResult(true), body);
    }

    public async Task SendEventToFilteredLocalPeersAsync<T>(
        string messageType,
        Func<ISignalingConnection, Task<bool>> filterFunc,
        T? body = null) where T : RequestBody
    {
        // One message object is built once and shared by every local connection that receives it.
        var message = UnifiedMessageBuilder.Instance.SetupHeader()
            .SetupEventPayload(messageType, ServerEndpoint)
            .SetupContent(body)
            .Build<T>();

        var messages = new List<Task>();

        // This covers every connection in the repository's index by id, whether or not it is
        // mapped to a user.
        foreach (var conn in this.connectionRepository.GetAllConnectionsByConnectionId())
        {
            messages.Add(SendIfNotClosed(conn.Value));
        }

        async Task SendIfNotClosed(ISignalingConnection connection)
        {
            // Local events should be sent out not to every peer connected to this server but only to :
            // 1.) The peers that were supplied by a filter
            // 2.) opened connections
            if (connection.IsClosed || filterFunc == null)
            {
                // A null filter sends nothing at all, rather than letting every connection pass.
                return;
            }

            bool filterPass = await filterFunc(connection);
            if (!filterPass)
            {
                return;
            }

            // Sends run concurrently, and the filter is awaited separately for each connection.
            await connection.Send(message);
        }

        await Task.WhenAll(messages);
    }

    public async Task SendEventToPeersAsync<T>(string messageType, T? body = null) where T : RequestBody
    {
        var tasks = new List<Task>();
        // The route map covers connections on every server. One message per route is built with a
        // destination of that connection id only and passed to the router's SendEvent.
        var routes = await routeMapService.GetAllRouteMapAsync();
        foreach (var route in routes)
        {
            var message = UnifiedMessageBuilder.Instance.SetupHeader().SetupEventPayload(messageType, ServerEndpoint)
                .SetupContent(body).Build<T>();
            message.Dst = new MessageEndPoint { ConnectionId = route.ConnectionId };
            tasks.Add(this.messageRouter.SendEvent(message));
        }

        await Task.WhenAll(tasks);
    }

    public async Task SendEventToPeerAsyncByUserId<T>(
        string messageName,
        Guid? src,
        Guid dst,
        T body) where T : RequestBody
    {
        // The event is built from bare ids and forwarded by the router. This overload has no
        // exclusion and no fan-out over connections.
        var message = MellerexMessageHelper.GetEventMessage(
            messageName,
            new MessageEndPoint(src),
            new MessageEndPoint(dst),
            body);

        await messageRouter.ForwardEvent(message, body);
    }

    /// <summary>
    ///     Return the number of connections of the user.
    /// </summary>
    public int GetOnlineConnectionNumber(Guid userId)
    {
        // The lookup result is ignored, so an unknown user leaves connections null and the count
        // is 0.
        connectionRepository.GetConnectionByParticipantId(userId, out var connections);
        return connections?.Count ?? 0;
    }

    /// <summary>
    ///     Return whether the user has active connections.
    /// </summary>
    public bool HasActiveConnections(Guid userId)
    {
        var mapByUser = connectionRepository.GetAllConnectionsByParticipants();
        // This stays true while the user's entry exists. RemoveConnection drops that entry once
        // the user's last connection is removed.
        return mapByUser.ContainsKey(userId);
    }

    /// <summary>
    ///     Get signaling server id.
    /// </summary>
    public string GetServerId()
    {
        return signalingServerIdProvider.GetServerId();
    }

    private void HandleLocalMessage(ISignalingConnection connection)
    {
        // Each emitted message goes to the router together with its connection. Exceptions from
        // HandleLocalServerMessage reach the error callback, which logs them.
        connection.UnifiedMessages.Subscribe(message =>
            {
                SafeOperation.ExecuteSafe(() => messageRouter.HandleLocalServerMessage(connection, message),
                        error =>
                        {
                            ConnectionManagerLog.LogErrorEmittingMessage(logger, error);
                        });
            }
        );
    }

    /// <summary>
    /// Waits until the connection is reconnected
    /// </summary>
    /// <param name="connectionId">The connection id to monitor</param>
    /// <returns></returns>
    private async Task<bool> AwaitReconnection(Guid connectionId)
    {
        // A new source is created for each wait and stored under the connection id, replacing any
        // source an earlier wait left there.
        var cancellationTokenSource = new CancellationTokenSource();

        try
        {
            delayRemovingConnection[connectionId] = cancellationTokenSource;

            // Wait for connection removal
            var timespan = TimeSpan.FromSeconds(5);
            // The default grace period is 5 seconds, and the configured value replaces it when
            // set. For example, TimeOutOnDisconnectInSec = 10 gives a 10-second wait.
            if (webSocketConnectionConfig.Value?.TimeOutOnDisconnectInSec != null)
            {
                timespan = TimeSpan.FromSeconds(webSocketConnectionConfig.Value.TimeOutOnDisconnectInSec.Value);
            }

            await Task.Delay(timespan, cancellationTokenSource.Token);
        }

        catch (TaskCanceledException) when (cancellationTokenSource.Token.IsCancellationRequested)
        {
            // Cancellation by MapToUser is the expected reconnection path, so it is logged only at
            // debug level.
            ConnectionManagerLog.LogTimerForDisconnectionCancelled(logger, LogLevel.Debug);
        }

        catch (Exception ex)
        {
            ConnectionManagerLog.LogErrorDelayingConnectionChecks(logger, ex);
        }

        finally
        {
            // The entry is removed on every path, so a finished wait leaves nothing for MapToUser
            // to cancel.
            delayRemovingConnection.TryRemove(connectionId, out _);
        }

        // if we reconnected already, connection will exist in our connection map
        return connectionRepository.GetAllConnectionsByConnectionId().ContainsKey(connectionId);
    }

    /// <summary>
    /// Waits for a reconnection and tells whether the connection came back here or on another server
    /// </summary>
    private async Task<bool> IsReconnected(Guid connectionId)
    {
        // True means the connection id is back in this server's repository.
        if (await AwaitReconnection(connectionId))
        {
            // still here
            return true;
        }

        // Otherwise, a route pointing at another server means the client reconnected there. A
        // missing route, or one still naming this server, counts as not reconnected.
        var serverId = signalingServerIdProvider.GetServerId();
        var routeMap = await routeMapService.GetRouteMapByConnectionIdAsync(connectionId);
        if (routeMap is not null && routeMap.ServerId != serverId)
        {
            return true;
        }

        return false;
    }

    private async Task RemoveRouteMapAndPublish(Guid connectionId, Guid? participantId, string serverId, Task<bool>? awaitReconnectTask = null)
    {
        // A missing task counts as not reconnected, so the route is removed immediately.
        if (awaitReconnectTask == null)
        {
            awaitReconnectTask = Task.FromResult(false);
        }

        // For an abnormal closure, this await lasts the whole grace period unless MapToUser
        // cancels it early.
        var reconnected = await awaitReconnectTask;
        if (reconnected)
        {
            // Connection was restored - we keep the route-map
            return;
        }

        // Publish user route delete 
        await routeMapService.RemoveRouteMapAsync(connectionId, participantId, serverId);

        // Remote servers are told only after the route map entry has been removed.
        await messagingService.PublishToRemoteServersAsync(new RouteRemovedEvent
        {
            Cid = connectionId,
            Pid = participantId,
            Sid = serverId
        });
    }

    /// <summary>
    /// When existingConnection is true, the pending messages and the route are left in place,
    /// because another instance holds this connection id. Only the socket is closed and the request
    /// id mapping cleared.
    /// </summary>
    private async Task CloseConnection(ISignalingConnection connection, bool existingConnection, Task<bool>? rejoinTask = null)
    {
        var connectionId = connection.ConnectionId;
        var userId = connection.UserId;
        var serverId = signalingServerIdProvider.GetServerId();
        if (!existingConnection)
        {
            taskCompletionRepository.CleanConnectionMessages(connection);
            // Not awaited, so closing the socket does not wait for the grace period, and the route
            // removal finishes in the background.
            _ = RemoveRouteMapAndPublish(connectionId, userId, serverId, rejoinTask);
        }

        await connection.CloseAsync();

        // The server request id mapping is cleared after the close, on both the existingConnection
        // true and false paths.
        taskCompletionRepository.ClearServerConnectionRequestIdMapping(connectionId);
    }
}
