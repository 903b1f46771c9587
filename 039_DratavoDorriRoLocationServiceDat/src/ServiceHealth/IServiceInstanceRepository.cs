namespace Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

/// <summary>
/// Operations handling for the ServiceInstance table.
/// </summary>
public interface IServiceInstanceRepository
{
    /// <summary>
    /// Gets the server state information for the current server IP for saving in the db table and caching.
    /// </summary>
    /// <param name="serverId">The server identifier.</param>
    /// <param name="isOnline">Indicated whether the server is online or offline.</param>
    /// <param name="updateFrequency">Update frequency in seconds.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateStatus(int serverId, bool isOnline, int updateFrequency, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the servers information.
    /// </summary>
    Task<IList<ServiceInstance>> GetServers();

    /// <summary>
    /// Gets the servers online or offline info in the last 24 hours for the specified period.
    /// </summary>
    /// <param name="from">The history start date.</param>
    /// <param name="to">The history end date.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<IList<ServiceInstanceHistory>> GetHistory(DateTime from, DateTime to, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the servers online or offline info on the specified date.
    /// </summary>
    /// <param name="locationId">The current location id.</param>
    /// <param name="at">Any point in time.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ServiceInstanceHistory> GetHistory(Guid locationId, DateTime at, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates dnses for the service.
    /// </summary>
    /// <param name="serverId">The server identifier.</param>
    /// <param name="dnses">The dns values installed on this computer.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateDnses(int serverId, IList<ServiceInstanceDns> dnses, CancellationToken cancellationToken = default);

    /// <summary>
    /// Makes the instance primary.
    /// </summary>
    /// <param name="serverId">The server id.</param>
    /// <param name="token">Cancellation token.</param>
    Task MakeServiceInstancePrimary(int serverId, CancellationToken token);
}
