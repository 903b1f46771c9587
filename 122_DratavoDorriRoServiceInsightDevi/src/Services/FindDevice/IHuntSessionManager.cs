using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal interface IHuntSessionManager
{
    /// <summary>
    /// Try pattern: returns false when sessionId has no session.
    /// </summary>
    bool TryGetSession(int sessionId, out IConnection session);

    void AddSession(int sessionId, IConnection socket);

    /// <summary>
    /// Removes by id; the overload below removes by connection instead.
    /// </summary>
    void RemoveSession(int sessionId);

    /// <summary>
    /// Removes the socket connection from the active hunt session list and 
    /// returns the sessionIds of all its sessions, none if session not found.
    /// </summary>
    int[] RemoveSession(IConnection socket);
}
