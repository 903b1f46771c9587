using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

/// <summary>
/// Interface for managing communication channels between the Location Service server and clients.
/// </summary>
public interface IChannelManager
{
    /// <summary>
    /// Registers a new client to a channel.
    /// </summary>
    /// <param name="clientId">The identifier of the client to register.</param>
    bool Register(LocationServiceClientId clientId);

    /// <summary>
    /// Manages when the connection has once been closed, performing necessary cleanup actions.
    /// </summary>
    void ConnectionClosed(LocationServiceClientId clientId);
}
