using System.Collections.Concurrent;
using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class HuntSessionManager : IHuntSessionManager
{
    private readonly ConcurrentDictionary<int, IConnection> _sessions = new();
    private readonly ConcurrentDictionary<IConnection, int> _connections = new();

    public bool TryGetSession(int sessionId, out IConnection session)
    {
        return _sessions.TryGetValue(sessionId, out session);
    }

    public void AddSession(int sessionId, IConnection socket)
    {
        _sessions[sessionId] = socket;
        _connections[socket] = sessionId;
    }

    public void RemoveSession(int sessionId)
    {
        if (_sessions.TryRemove(sessionId, out var session))
        {
            _connections.TryRemove(session, out _);
        }
    }

    public int RemoveSession(IConnection socket)
    {
        if (!_connections.TryRemove(socket, out var sessionId))
        {
            return -1;
        }

        _sessions.TryRemove(sessionId, out _);
        return sessionId;
    }
}
