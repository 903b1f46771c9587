/*
 * Keeps LiveView sessions in memory in three concurrent dictionaries: live sessions indexed by
 * connection and by session id, and saved sessions indexed by saved-session id. StoreSession
 * always writes the id index and writes the connection index only when the session has a
 * connection, so API sessions are reachable by id alone. Both TryRemove overloads take a session
 * out of the index they are given and then out of the other, and for sessions marked saved they
 * also drop the saved entry. Send looks the session up by id and writes the payload to its
 * connection.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.Comm;

namespace LiveView.Xds
{
    /// <summary>
    /// LiveView session 的内存存储。
    /// </summary>
    internal class LiveViewSessionStorage : ILiveViewSessionStorage, Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView.ILiveViewSessionStorage
    {
        #region Fields
        /// <summary>
        /// WebSocket连接到LiveViewSession的映射。
        /// </summary>
        private readonly ConcurrentDictionary<IConnection, LiveViewSession> _connectionToSession = new();

        /// <summary>
        /// SessionID到LiveViewSession的映射。
        /// </summary>
        private readonly ConcurrentDictionary<int, LiveViewSession> _sessionIdToSession = new();

        /// <summary>
        /// 保存的LiveViewSession。
        /// </summary>
        private readonly ConcurrentDictionary<int, LiveViewSavedSession> _savedSessions = new();
        #endregion

        #region Methods
        public void Send(int sessionId, string payload)
        {
            // Unknown ids and API sessions (no connection) are skipped silently.
            if (_sessionIdToSession.TryGetValue(sessionId, out var sessionInfo) && sessionInfo.WebSocket != null)
            {
                sessionInfo.WebSocket.Send(payload);
            }
        }

        /// <summary>
        /// 存储临时会话。
        /// </summary>
        /// <param name="session">LiveViewSession实例</param>
        public void StoreSession(LiveViewSession session)
        {
            // The indexer replaces any earlier session stored under the same id instead of
            // failing.
            _sessionIdToSession[session.SessionId] = session;

            if (session.WebSocket != null)
            {
                // API sessions never enter this index, so TryGetValue(IConnection) and GetAll
                // cannot return them.
                _connectionToSession[session.WebSocket] = session;
            }
        }

        /// <summary>
        /// 存储保存的会话
        /// </summary>
        public void StoreSavedSession(LiveViewSavedSession session)
        {
            // TryAdd keeps the first session stored for an id; a later one with the same id is
            // ignored without error.
            _savedSessions.TryAdd(session.SavedSessionId, session);
        }

        /// <summary>
        /// 尝试获取与指定WebSocket连接关联的LiveViewSession。
        /// </summary>
        public bool TryGetValue(IConnection connection, out LiveViewSession session)
        {
            return _connectionToSession.TryGetValue(connection, out session);
        }

        /// <summary>
        /// 尝试获取与指定SessionId关联的LiveViewSavedSession。
        /// </summary>
        public bool TryGetSavedSession(int sessionId, out LiveViewSavedSession session)
        {
            return _savedSessions.TryGetValue(sessionId, out session);
        }

        /// <summary>
        /// 尝试获取与指定SessionId关联的LiveViewSession。
        /// </summary>
        public bool TryGetValue(int sessionId, out LiveViewSession session)
        {
            return _sessionIdToSession.TryGetValue(sessionId, out session);
        }

        public IEnumerable<LiveViewSession> GetAll()
        {
            // Only connection-backed sessions are returned; API sessions are left out, unlike
            // SessionIds.
            return _connectionToSession.Values;
        }

        /// <summary>
        /// 移除指定WebSocket连接的会话信息。
        /// </summary>
        public bool TryRemove(IConnection connection, out LiveViewSession session)
        {
            if (!_connectionToSession.TryRemove(connection, out session))
            {
                return false;
            }

            // Keeps the id index in step with the connection index.
            _sessionIdToSession.TryRemove(session.SessionId, out _);

            if (session.IsSaved)
            {
                // The saved entry is looked up by the live SessionId, so it is only removed when
                // the saved session was stored under that same id.
                _savedSessions.TryRemove(session.SessionId, out _);
            }

            return true;
        }

        /// <summary>
        /// 移除指定SessionId的会话信息。
        /// </summary>
        public bool TryRemove(int sessionId, out LiveViewSession session)
        {
            if (!_sessionIdToSession.TryRemove(sessionId, out session))
            {
                return false;
            }

            // API sessions have no connection entry to remove.
            if (session.WebSocket != null)
            {
                _connectionToSession.TryRemove(session.WebSocket, out _);
            }

            if (session.IsSaved)
            {
                _savedSessions.TryRemove(session.SessionId, out _);
            }

            return true;
        }

        /// <summary>
        /// 清空所有会话信息。
        /// </summary>
        public void Clear()
        {
            // Each dictionary is cleared on its own, one after the other.
            _connectionToSession.Clear();
            _sessionIdToSession.Clear();
            _savedSessions.Clear();
        }

        /// <summary>
        /// Covers every stored live session, API sessions included.
        /// </summary>
        public ICollection<int> SessionIds => _sessionIdToSession.Keys;
        #endregion
    }
}
