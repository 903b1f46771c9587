/*
 * Declares storage for live sessions, reachable both by integer session id and by connection, plus
 * a separate store for saved sessions. TryGetKey maps a session id back to its connection.
 * Sessions can be removed by either key, and the Try methods return a bool with an out value.
 */
using Dratavo.Comm;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    interface ILiveViewSessionStorage
    {
        ICollection<int> SessionIds { get; }

        void StoreSession(LiveViewSession session);
        void StoreSavedSession(LiveViewSavedSession session);
        bool TryGetValue(int sessionId, out LiveViewSession session);
        bool TryGetKey(int sessionId, out IConnection connection);
        bool TryGetValue(IConnection connection, out LiveViewSession session);
        bool TryGetSavedSession(int sessionId, out LiveViewSavedSession session);
        IEnumerable<LiveViewSession> GetAll();
        bool TryRemove(IConnection connection, out LiveViewSession session);
        bool TryRemove(int sessionId, out LiveViewSession session);
        void Clear();
    }
}
