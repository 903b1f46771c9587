namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

/// <summary>
/// Governs behavior and operations for a LocationServiceClient. 
/// </summary>
public interface ILocationServiceClient
{
    /// <summary>
    /// Returns the ILocationServiceApi instance if the calling server hosts the specified location.
    /// </summary>
    /// <typeparam name="TService">Service type.</typeparam>
    Task<TService?> GetService<TService>(Guid locationId) where TService : class;

    /// <summary>
    /// Returns the ILocationServiceApi instance if the calling server has the specified server id.
    /// </summary>
    Task<TService?> GetService<TService>(int serverId) where TService : class;

    /// <summary>
    /// Returns the ILocationServiceApi instance which is not hosted by the calling server.
    /// </summary>
    Task<TService?> GetService<TService>() where TService : class => GetService<TService>(0);

    /// <summary>
    /// The server id to ask for services (0, the primary, as <see cref="GetService{TService}()"/> uses) while
    /// connected to the communication backend; null when no server is available.
    /// </summary>
    int? GetAvailableServer() => IsConnected ? 0 : null;

    /// <summary>
    /// Unique identifier for the client instance.
    /// </summary>
    LocationServiceClientId ClientId { get; }

    /// <summary>
    /// True if connected to the communication backend.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Raised with the new connection state. The wrapper raises it only after a change has lasted
    /// for its timeout.
    /// </summary>
    event EventHandler<bool> OnServiceConnectionChanged;
}
