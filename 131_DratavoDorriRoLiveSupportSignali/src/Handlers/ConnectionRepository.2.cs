using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers
{
    /// <summary>
    /// Connection Repository which stores all connections in concurrent dictionary
    /// </summary>
    public class ConnectionRepository : IConnectionRepository
    {
        private readonly TimeSpan keepAlivePingTime;
        private readonly ILogger logger;

        /// <summary>
        /// ConnectionId as a key __ signaling connection as value
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ISignalingConnection> allConnectionsByConnectionId = new();

        /// <summary>
        /// ParticipantId as a key __ another concurrent dictionary [connectionId as a key and signalingConnection as value [which stored in allConnectionsByConnectionId dictionary too]] as value
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>> allConnectionsByParticipants = new();

        /// <summary>
        /// Without a configured keep-alive interval, 180 seconds is used.
        /// </summary>
        public ConnectionRepository(IOptions<ConnectionConfiguration> webSocketConnectionConfig, ILogger<ConnectionRepository> logger)
        {
            this.keepAlivePingTime = TimeSpan.FromSeconds(webSocketConnectionConfig.Value.KeepAliveIntervalInSec ?? 180);
            this.logger = logger;
        }

        public void AddOrUpdateConnectionByConnectionId(ISignalingConnection newConnection, out ISignalingConnection? oldConnection)
        {
            // Captured inside the update delegate because AddOrUpdate does not return the value it
            // replaced; stays null when the id was new.
            ISignalingConnection? connection = null;
            // Adding or replacing connection for connectionId
            allConnectionsByConnectionId.AddOrUpdate(newConnection.ConnectionId, newConnection, (_, existingConnection) =>
            {
                // The update delegate may run more than once under contention, so this holds
                // whichever existing value the last attempt saw.
                connection = existingConnection;
                // Replacing existing connection
                return newConnection;
            });
            oldConnection = connection;
        }

        public void AddOrUpdateConnectionByParticipantId(
            Guid userId,
            ConcurrentDictionary<Guid, ISignalingConnection> newConnection,
            ISignalingConnection connection)
        {
            // When the participant already has a map, the passed-in map is ignored and only this
            // one connection is merged into the existing map.
            allConnectionsByParticipants.AddOrUpdate(userId, newConnection, (_, l) =>
            {
                // Logged and traced on every merge into an existing participant, even when the
                // connection id itself is new to that participant.
                this.logger.LogReplaceConnection(
                    LogLevel.Debug,
                    connection.ConnectionId,
                    userId);

                Tracing.SignalingEvents.ConnectionReplacedEvent();

                // The inner map is changed inside the outer update delegate, so a retried delegate
                // repeats this harmless add-or-replace. It is changed under the map's lock, so
                // RemoveConnectionByParticipantId cannot drop the entry between this add and its
                // emptiness check.
                lock (l)
                {
                    l.AddOrUpdate(connection.ConnectionId, connection, (_, _) =>
                    {
                        return connection;
                    });
                }

                return l;
            });
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; callers' changes affect the repository
        /// directly.
        /// </summary>
        public ConcurrentDictionary<Guid, ISignalingConnection> GetAllConnectionsByConnectionId() => this.allConnectionsByConnectionId;

        public ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>> GetAllConnectionsByParticipants()
            => this.allConnectionsByParticipants;

        public bool GetConnectionByConnectionId(Guid connectionId, out ISignalingConnection connection) => this.allConnectionsByConnectionId.TryGetValue(connectionId, out connection);

        public bool GetConnectionByParticipantId(Guid userId, out ConcurrentDictionary<Guid, ISignalingConnection> connections) => this.allConnectionsByParticipants.TryGetValue(userId, out connections);

        /// <summary>
        /// A connection counts as inactive when keep-alive has not run, it has never sent a
        /// message, its socket is not Open, or it has been silent for at least the keep-alive
        /// interval.
        /// </summary>
        public IEnumerable<ISignalingConnection> GetInactiveConnections()
        {
            // Get the current tick count, which is the number of milliseconds since the system boot, available on all .NET platforms
            long ticksNow = Environment.TickCount64;

            // Lazily evaluated: the filter runs when enumerated, against the dictionary contents
            // at that moment, while ticksNow stays fixed from the call.
            return allConnectionsByConnectionId.Values.Where(conn =>
            {
                long? lastActivityTime = conn.LastMessageTimeInTicks;
                
                if (!conn.HasKeepAliveRun || !lastActivityTime.HasValue || conn.SocketWrapper.State != WebSocketState.Open)
                {
                    return true;
                }
                // Both values are milliseconds from Environment.TickCount64, e.g. 250000 - 60000 =
                // 190000 ms, which is inactive against the 180 s default.
                long ticksSinceLastActivity = ticksNow - lastActivityTime.Value;
                // Handle potential wraparound if needed
                if (ticksSinceLastActivity < 0)
                {
                    ticksSinceLastActivity = Int32.MaxValue - lastActivityTime.Value + ticksNow;
                }
                // The comparison is inclusive, so exactly the interval already counts as inactive.
                return TimeSpan.FromMilliseconds(ticksSinceLastActivity) >= keepAlivePingTime;
            });
        }

        /// <summary>
        /// Removes only when both key and value match, so a connection that has already been
        /// replaced under the same id is left in place.
        /// </summary>
        public bool RemoveConnectionByConnectionId(KeyValuePair<Guid, ISignalingConnection> connectionToBeRemoved)
        {
            return allConnectionsByConnectionId.TryRemove(connectionToBeRemoved);
        }

        public bool RemoveConnectionByParticipantId(Guid userId)
        {
            // Drops the participant's inner map only while it is still empty and still the one
            // stored, so a connection mapped to the user meanwhile keeps the user's entry.
            if (!allConnectionsByParticipants.TryGetValue(userId, out var userConnections))
            {
                return false;
            }

            lock (userConnections)
            {
                return userConnections.IsEmpty && allConnectionsByParticipants.TryRemove(
                    new KeyValuePair<Guid, ConcurrentDictionary<Guid, ISignalingConnection>>(userId, userConnections));
            }
        }
    }
}
