/*
 * Adapts the comm library's ServerConnectionManager to IServerConnectionManager. Server add,
 * remove and lookup calls pass straight through. Start applies ClientConfiguration to the manager
 * and then starts it. Between Start and Stop, the manager's connect and disconnect events are
 * re-raised to this wrapper's subscribers.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Options;

using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

/// <summary>
/// A wrapper class for managing connections to servers, providing methods to connect, disconnect, and manage server connections.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Comm functionality wrapper which can't be tested easily.")]
internal class ServerConnectionManagerWrapper(IOptions<ClientConfiguration> clientConfiguration) : IServerConnectionManager
{
    #region Overrides

    /// <inheritdoc />
    public event EventHandler<ICommConnection>? OnConnected;

    /// <inheritdoc />
    public event EventHandler<ICommConnection>? OnDisconnected;
    #endregion Overrides

    private readonly ServerConnectionManager _connectionManager = new ServerConnectionManager();

    #region Public methods

    public void AddServer(int id, string name, IEnumerable<(string DnsName, int Port)> dnses)
    {
        // Passes the sequence on unchanged when it is already an array, and otherwise copies it
        // with ToArray.
        _connectionManager.AddServer(id, name, dnses as (string DnsName, int Port)[] ?? dnses.ToArray());
    }

    public void RemoveServer(int id)
    {
        _connectionManager.RemoveServer(id);
    }

    public int GetServerIdByConnection(IConnection connection)
    {
        return _connectionManager.GetServerIdByConnection(connection);
    }

    public ICommConnection GetConnection(int serverId)
    {
        return _connectionManager.GetConnection(serverId);
    }

    public void Start()
    {
        MessageFactory.Register(typeof(RemoteCallMsg), false);

        // The fallbacks (true, true, 60, 3) apply only when Value is null; a bound configuration
        // that omits PulseInterval still yields 0, not 60.
        _connectionManager.SecureConnectionOnly = clientConfiguration.Value?.SecureConnectionOnly ?? true;

        _connectionManager.Environment.Configuration.Ssl = clientConfiguration.Value?.UseSsl ?? true;

        // Load(true) runs only when ClientCertificate is set; otherwise LocalCertificate becomes
        // null.
        X509Certificate? clientCertificate = clientConfiguration.Value?.ClientCertificate?.Load(true);

        _connectionManager.Environment.Configuration.LocalCertificate = clientCertificate;

        _connectionManager.Protocol.PulseInterval = clientConfiguration.Value?.PulseInterval ?? 60;

        _connectionManager.DelayMaxIncrementTimes = clientConfiguration.Value?.DelayMaxIncrementTimes ?? 3;

        // Handlers are attached before Start, so no connect or disconnect event raised after the
        // manager starts is missed.
        _connectionManager.OnConnected += OnServerConnected;

        _connectionManager.OnDisconnected += OnServerDisconnected;

        _connectionManager.Start();
    }

    public void Stop()
    {
        // Handlers are detached before Stop, so disconnects raised while stopping are not
        // forwarded.
        _connectionManager.OnConnected -= OnServerConnected;

        _connectionManager.OnDisconnected -= OnServerDisconnected;

        _connectionManager.Stop();
    }

    #endregion Public methods

    private void OnServerDisconnected(object sender, ICommConnection connection)
    {
        // Re-raises with the manager's original sender rather than this wrapper.
        OnDisconnected?.Invoke(sender, connection);
    }

    private void OnServerConnected(object sender, ICommConnection connection)
    {
        OnConnected?.Invoke(sender, connection);
    }
}
