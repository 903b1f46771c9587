using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

/// <summary>
/// Operations handling for the floor table.
/// </summary>
public interface ILocationRepository
{
    /// <summary>
    /// Create a floor.
    /// </summary>
    /// <param name="request">Floor request.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Guid> Create(Floor request, CancellationToken token = default);

    /// <summary>
    /// Create floors.
    /// </summary>
    /// <param name="requests">Floor requests.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Guid>> BulkCreate(IEnumerable<Floor> requests, CancellationToken token = default);

    /// <summary>
    /// Update a floor.
    /// </summary>
    /// <param name="floor">Floor floor.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Update(Floor floor, CancellationToken token = default);

    /// <summary>
    /// Deletes a floor.
    /// </summary>
    /// <param name="id">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>True if the entity is found and deleted; false otherwise.</returns>
    Task<bool> Delete(Guid id, CancellationToken token = default);

    /// <summary>
    /// Deletes a floor range.
    /// </summary>
    /// <param name="floorIds">Location image ids.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> DeleteRange(Guid[] floorIds, CancellationToken token = default);

    /// <summary>
    /// Gets floors with their segements in filtered order without its components.
    /// </summary>
    /// <param name="filter">Floor request Filter.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<LocationSummaryItem>> GetAllSummary(LocationRequestFilter filter, CancellationToken token = default);

    /// <summary>
    /// Gets floors with their segements in filtered order.
    /// </summary>
    /// <param name="filter">Floor request filter.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Floor>> GetAll(LocationRequestFilter filter, CancellationToken token = default);

    /// <summary>
    /// Gets the floors of the data provider.
    /// </summary>
    /// <param name="dataProviderId">Data provider id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Floor>> GetByDataProviderId(Guid dataProviderId, CancellationToken token = default);

    /// <summary>
    /// Gets a floor.
    /// </summary>
    /// <param name="id">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Floor> Get(Guid id, CancellationToken token = default);
}
