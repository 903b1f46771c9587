/*
 * Keeps live signaling connections in two concurrent indexes: by user, holding a per-user map of
 * connection id to connection, and by connection id alone. Adding to and emptying a user's inner
 * map are serialized by locking that inner map instance, so a user's entry is removed only while
 * it is empty and still stored. Removals match on the stored value, so a replacement stored under
 * the same key survives. Inactive connections are found by comparing elapsed milliseconds since
 * each connection's last message against a configured keep-alive span.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;
using Dratavo.Mellerex.Share.Model.Configuration;
using System.Net.WebSockets;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

public class ConnectionRepository : IConnectionRepository
{
	private readonly TimeSpan _timeToRemoveInactiveConnection;

	private readonly ILogger _logger;
	/// <summary>
	/// Outer key is the user id; the inner map's key is the connection id.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>> _participantToSignalingConnectionMap = [];
	private readonly ConcurrentDictionary<Guid, ISignalingConnection> _connectionIdToSignalingConnectionMap = [];

	public ConnectionRepository(IOptions<ConnectionConfiguration> webSocketConnectionConfig, ILogger<ConnectionRepository> logger)
	{
		// With KeepAliveIntervalInSec unset the span is 180 seconds; with 30 it is 30 seconds.
		_timeToRemoveInactiveConnection = TimeSpan.FromSeconds(webSocketConnectionConfig.Value.KeepAliveIntervalInSec ?? 180);
		_logger = logger;
	}

	public bool GetConnectionByParticipantId(Guid userId, out ConcurrentDictionary<Guid, ISignalingConnection> connections)
	{
		return _participantToSignalingConnectionMap.TryGetValue(userId, out connections);
	}

	public bool GetConnectionByConnectionId(Guid connectionId, out ISignalingConnection connection)
	{
		return _connectionIdToSignalingConnectionMap.TryGetValue(connectionId, out connection);
	}

	/// <summary>
	/// Returns the live map, not a copy, so callers that change it change the repository's state.
	/// </summary>
	public ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>> GetAllConnectionsByParticipants()
	{
		return _participantToSignalingConnectionMap;
	}

	public ConcurrentDictionary<Guid, ISignalingConnection> GetAllConnectionsByConnectionId()
	{
		return _connectionIdToSignalingConnectionMap;
	}
	
	public void AddOrUpdateConnectionByParticipantId(Guid userId, ConcurrentDictionary<Guid, ISignalingConnection> newConnection, ISignalingConnection connection)
	{
		// When the user has no entry, the passed map is stored as is; otherwise the existing inner
		// map is kept and the connection is added to it.
		_participantToSignalingConnectionMap.AddOrUpdate(userId, newConnection, (_, l) =>
		{
			_logger.LogReplaceConnection(LogLevel.Debug, connection.ConnectionId, userId);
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

	public void AddOrUpdateConnectionByConnectionId(ISignalingConnection newConnection, out ISignalingConnection oldConnection)
	{
		ISignalingConnection? connection = null;

		// The update delegate records the replaced connection, so oldConnection stays null when
		// the id was new.
		_connectionIdToSignalingConnectionMap.AddOrUpdate(newConnection.ConnectionId, newConnection, (_, existingConnection) =>
		{
			connection = existingConnection;
			return newConnection;
		});

		oldConnection = connection;
	}

	public bool RemoveConnectionByParticipantId(Guid userId)
	{
		// The entry is removed only while its inner map is still empty and still the one stored,
		// so a connection mapped to the user meanwhile keeps the user's entry.
		if (!_participantToSignalingConnectionMap.TryGetValue(userId, out var userConnections))
		{
			return false;
		}

		lock (userConnections)
		{
			return userConnections.IsEmpty && _participantToSignalingConnectionMap.TryRemove(
				new KeyValuePair<Guid, ConcurrentDictionary<Guid, ISignalingConnection>>(userId, userConnections));
		}
	}

	/// <summary>
	/// Removes only if the stored value still equals the given one, so a newer connection under the
	/// same id is left in place.
	/// </summary>
	public bool RemoveConnectionByConnectionId(KeyValuePair<Guid, ISignalingConnection> connectionToBeRemoved)
	{
		return _connectionIdToSignalingConnectionMap.TryRemove(connectionToBeRemoved);
	}
	

	public IEnumerable<ISignalingConnection> GetInactiveConnections()
	{
		// TickCount64 counts milliseconds, taken once when this method is called, while the filter
		// below runs lazily each time the result is enumerated.
		var ticksNow = Environment.TickCount64;

		return _connectionIdToSignalingConnectionMap.Values.Where(conn =>
		{
			var lastMessageTimeInTicks = conn.LastMessageTimeInTicks;

			// A connection whose keep-alive has not run, that has no message time yet, or whose
			// socket is not open counts as inactive at once.
			if (!conn.HasKeepAliveRun ||
				!lastMessageTimeInTicks.HasValue ||
				conn.SocketWrapper.State != WebSocketState.Open)
			{
				return true;
			}

			var interval = ticksNow - lastMessageTimeInTicks.Value;
			
			// Handle wrap-around scenario: if ticksNow < lastMessageTimeInTicks, the counter has wrapped around
			if (interval < 0)
			{
				// Calculate the interval assuming the counter wrapped around
				// The maximum value of int is 2,147,483,647
				interval = int.MaxValue - lastMessageTimeInTicks.Value + ticksNow;
			}
			
			// For a 180-second span, a connection last heard 180000 milliseconds ago or more is
			// returned as inactive.
			return TimeSpan.FromMilliseconds(interval) >= _timeToRemoveInactiveConnection;
		});
	}
}
