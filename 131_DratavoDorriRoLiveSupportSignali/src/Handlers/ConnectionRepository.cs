/*
 * Keeps every signaling connection in two concurrent maps: one keyed by connection id, and one
 * keyed by participant id whose value is that participant's own map of connections by id. Callers
 * add to and remove from each map separately, so keeping the two in step is up to them.
 * GetInactiveConnections scans the flat map and measures idle time against the configured
 * keep-alive interval.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <inheritdoc cref="IConnectionRepository"/>
public class ConnectionRepository : IConnectionRepository
{
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>>
        connectionsByParticipant = new();

    // Local Connection object as a list that connect to the SignalingService
    private readonly ConcurrentDictionary<Guid, ISignalingConnection> connections = new();
    private readonly TimeSpan delayDisconnect;
    private readonly ILogger logger;

    /// <summary>
    /// Constructor of the ConnectionRepository that accepts the connection configuration and logger.
    /// </summary>
    /// <param name="webSocketConnectionConfig">Configuration for web socket connections.</param>
    /// <param name="logger">Logger to log the connection handler events.</param>
    public ConnectionRepository(IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        ILogger<ConnectionRepository> logger)
    {
        // A missing KeepAliveIntervalInSec gives a 180-second idle limit, while a value of 30
        // gives 30 seconds.
        delayDisconnect = TimeSpan.FromSeconds(webSocketConnectionConfig.Value.KeepAliveIntervalInSec.GetValueOrDefault(180));
        this.logger = logger;
    }

    /// <inheritdoc/>
    public void AddOrUpdateConnectionByConnectionId(ISignalingConnection newConnection,
        out ISignalingConnection? oldConnection)
    {
        ISignalingConnection? connection = null;
        // The update delegate records the replaced entry, so oldConnection stays null when the id
        // was new and holds the previous connection when it was overwritten.
        connections.AddOrUpdate(newConnection.ConnectionId, newConnection,
            (_, existingConnection) =>
            {
                connection = existingConnection;
                return newConnection;
            });
        oldConnection = connection;
    }

    /// <inheritdoc/>
    public void AddOrUpdateConnectionByParticipantId(Guid userId,
        ConcurrentDictionary<Guid, ISignalingConnection> newConnection, ISignalingConnection connection)
    {
        // For a new participant, the supplied inner map is stored as given. For a known one, that
        // map is ignored and the connection is added to or replaces its entry in the existing
        // inner map.
        connectionsByParticipant.AddOrUpdate(userId, newConnection, (_, l) =>
        {
            logger.LogReplaceConnection(LogLevel.Debug, connection.ConnectionId, userId);
            SignalingEvents.ConnectionReplacedEvent();
            // Added under the inner map's lock, so RemoveConnectionByParticipantId cannot drop
            // the entry between this add and its emptiness check.
            lock (l)
            {
                l.AddOrUpdate(connection.ConnectionId, connection, (_, _) => connection);
            }

            return l;
        });
    }

    /// <inheritdoc/>
    public ConcurrentDictionary<Guid, ISignalingConnection> GetAllConnectionsByConnectionId()
    {
        return connections;
    }

    /// <inheritdoc/>
    public ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>>
        GetAllConnectionsByParticipants()
    {
        return connectionsByParticipant;
    }

    /// <inheritdoc/>
    public bool GetConnectionByConnectionId(Guid connectionId, out ISignalingConnection? connection)
    {
        return connections.TryGetValue(connectionId, out connection);
    }

    /// <inheritdoc/>
    public bool GetConnectionByParticipantId(Guid userId,
        out ConcurrentDictionary<Guid, ISignalingConnection>? connections)
    {
        return connectionsByParticipant.TryGetValue(userId, out connections);
    }

    /// <inheritdoc/>
    public IEnumerable<ISignalingConnection> GetInactiveConnections()
    {
        // This moment is captured once. The Where below is lazy and runs only when enumerated, but
        // every connection is measured against this time.
        long ticksNow = Environment.TickCount64;
        return this.connections.Values.Where(conn =>
        {
            long? lastTicks = conn.LastMessageTimeInTicks;
            // A connection with no completed keep-alive, no message time, or a socket that is not
            // open counts as inactive at once.
            if (!conn.HasKeepAliveRun || lastTicks == null || conn.SocketWrapper.State != WebSocketState.Open)
            {
                return true;
            }

            long elapsedTicks = ticksNow - lastTicks.Value;
            if (elapsedTicks < 0)
            {
                elapsedTicks = int.MaxValue - lastTicks.Value + ticksNow;
            }

            // Ticks are milliseconds here: a last message at 1,000,000 and now at 1,200,000 give
            // 200 seconds, which meets the default 180-second limit.
            TimeSpan elapsed = TimeSpan.FromMilliseconds(elapsedTicks);
            return elapsed >= delayDisconnect;
        });
    }

    /// <inheritdoc/>
    public bool RemoveConnectionByConnectionId(KeyValuePair<Guid, ISignalingConnection> connectionToBeRemoved)
    {
        // The entry is removed only if the id still maps to this same connection, so a connection
        // replaced after it was picked stays.
        return connections.TryRemove(connectionToBeRemoved);
    }

    /// <inheritdoc/>
    public bool RemoveConnectionByParticipantId(Guid userId)
    {
        // The entry is removed only while its inner map is still empty and still the one stored,
        // so a connection mapped to the user meanwhile keeps the user's entry.
        if (!connectionsByParticipant.TryGetValue(userId, out var userConnections))
        {
            return false;
        }

        lock (userConnections)
        {
            return userConnections.IsEmpty && connectionsByParticipant.TryRemove(
                new KeyValuePair<Guid, ConcurrentDictionary<Guid, ISignalingConnection>>(userId, userConnections));
        }
    }
}
