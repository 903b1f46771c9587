/*
 * Thread-safe map from integer hunt session IDs to their connections. One connection can own many
 * sessions, and AddSession overwrites any existing entry for an ID.
 */
using System.Collections.Concurrent;
using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class HuntSessionManager : IHuntSessionManager
{
    private readonly ConcurrentDictionary<int, IConnection> _sessions = new();

    public bool TryGetSession(int sessionId, out IConnection session)
    {
        return _sessions.TryGetValue(sessionId, out session);
    }

    public void AddSession(int sessionId, IConnection socket)
    {
        _sessions[sessionId] = socket;
    }

    public void RemoveSession(int sessionId)
    {
        _sessions.TryRemove(sessionId, out _);
    }

    public int[] RemoveSession(IConnection socket)
    {
        // ToList takes a snapshot of the matching IDs before removing them. Only the IDs that this
        // call actually removed are returned.
        return _sessions.Where(e => Equals(e.Value, socket)).Select(e => e.Key).ToList()
            .Where(sessionId => _sessions.TryRemove(sessionId, out _)).ToArray();
    }
}
