using Dratavo.Comm;
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

/// <summary>
/// Abstraction over the comm-library connection manager, so that the client can be built without
/// it.
/// </summary>
internal interface IServerConnectionManager
{
    /// <summary>
    /// Occurs when connected to a server.
    /// </summary>
    event EventHandler<ICommConnection> OnConnected;
    /// <summary>
    /// Occurs when disconnected from a server.
    /// </summary>
    event EventHandler<ICommConnection> OnDisconnected;
    /// <summary>
    /// Each server is identified by id and can have several DNS name and port endpoints.
    /// </summary>
    void AddServer(int id, string name, IEnumerable<(string DnsName, int Port)> dnses);
    void RemoveServer(int id);
    int GetServerIdByConnection(IConnection connection);
    ICommConnection GetConnection(int serverId);
    void Start();
    void Stop();
}
