/*
 * Keeps live-view sessions in three concurrent maps: every stored session by its session id,
 * sessions that have a WebSocket by that connection, and saved sessions by saved-session id.
 * StoreSession always fills the id map and fills the connection map only when WebSocket is
 * non-null. Removal by either key looks the session up in one map and then uses it to clear the
 * other map and, if IsSaved, the saved map. Because GetAll reads the connection map while
 * SessionIds reads the id map, the two can list different sessions.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    internal class LiveViewSessionStorage : ILiveViewSessionStorage, Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView.ILiveViewSessionStorage
    {
        /// <summary>
        /// Only sessions that had a non-null WebSocket when stored are held here.
        /// </summary>
        private readonly ConcurrentDictionary<IConnection, LiveViewSession> connectionLiveViewSessions =
            new ConcurrentDictionary<IConnection, LiveViewSession>();

        /// <summary>
        /// Primary index; each call to StoreSession puts the session here.
        /// </summary>
        private readonly ConcurrentDictionary<int, LiveViewSession> sessionIdToLiveViewSession =
            new ConcurrentDictionary<int, LiveViewSession>();

        /// <summary>
        /// Filled only by StoreSavedSession under SavedSessionId, while the removal paths delete
        /// under the live session's SessionId.
        /// </summary>
        private readonly ConcurrentDictionary<int, LiveViewSavedSession> savedLiveViewSessions =
            new ConcurrentDictionary<int, LiveViewSavedSession>();

        public void Send(int sessionId, string payload)
        {
            // An unknown id, or a session with no WebSocket, makes Send do nothing and report
            // nothing.
            if (sessionIdToLiveViewSession.TryGetValue(sessionId, out var liveViewSession) &&
                liveViewSession.WebSocket != null)
            {
                liveViewSession.WebSocket.Send(payload);
            }
        }

        public ICollection<int> SessionIds => sessionIdToLiveViewSession.Keys;

        public void StoreSession(LiveViewSession session)
        {
            // The indexer replaces any session already stored under this id instead of throwing.
            sessionIdToLiveViewSession[session.SessionId] = session;
            if (session.WebSocket != null)
            {
                connectionLiveViewSessions[session.WebSocket] = session;
            }
        }

        public void StoreSavedSession(LiveViewSavedSession session)
        {
            // TryAdd keeps the first session for a duplicate SavedSessionId and ignores later ones
            // without reporting it.
            savedLiveViewSessions.TryAdd(session.SavedSessionId, session);
        }

        public bool TryGetValue(int sessionId, out LiveViewSession session)
        {
            return sessionIdToLiveViewSession.TryGetValue(sessionId, out session);
        }

        public bool TryGetKey(int sessionId, out IConnection connection)
        {
            // False covers both an unknown id and a known session whose WebSocket is null.
            connection = sessionIdToLiveViewSession.TryGetValue(sessionId, out var session) ? session.WebSocket : null;
            return connection != null;
        }

        public bool TryGetValue(IConnection connection, out LiveViewSession session)
        {
            return connectionLiveViewSessions.TryGetValue(connection, out session);
        }

        public bool TryGetSavedSession(int sessionId, out LiveViewSavedSession session)
        {
            return savedLiveViewSessions.TryGetValue(sessionId, out session);
        }

        public IEnumerable<LiveViewSession> GetAll()
        {
            // Sessions stored without a WebSocket are left out, since only the connection map is
            // enumerated.
            return connectionLiveViewSessions.Values;
        }

        public bool TryRemove(IConnection connection, out LiveViewSession session)
        {
            // The session removed here supplies the SessionId needed to clear the other two maps.
            if (!connectionLiveViewSessions.TryRemove(connection, out session))
            {
                return false;
            }

            sessionIdToLiveViewSession.TryRemove(session.SessionId, out _);
            if (session.IsSaved)
            {
                savedLiveViewSessions.TryRemove(session.SessionId, out _);
            }
            return true;
        }

        public bool TryRemove(int sessionId, out LiveViewSession session)
        {
            // Removing by id first also covers sessions that never had a connection entry.
            if (!sessionIdToLiveViewSession.TryRemove(sessionId, out session))
            {
                return false;
            }
            if (session.WebSocket != null)
            {
                connectionLiveViewSessions.TryRemove(session.WebSocket, out _);
            }

            if (session.IsSaved)
            {
                savedLiveViewSessions.TryRemove(session.SessionId, out _);
            }
            return true;
        }

        public void Clear()
        {
            // Each map is cleared separately, so a concurrent reader can briefly see some maps
            // emptied and others not.
            connectionLiveViewSessions.Clear();
            sessionIdToLiveViewSession.Clear();
            savedLiveViewSessions.Clear();
        }
    }
}
