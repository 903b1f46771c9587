using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.LocationImages;

/// <summary>
/// Operations handling for the location image table.
/// </summary>
public interface ILocationImageRepository
{
    /// <summary>
    /// Creates a locationImage.
    /// </summary>
    /// <param name="request">Location image source request.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Guid> Create(LocationImageSource request, CancellationToken token = default);

    /// <summary>
    /// Creates location images.
    /// </summary>
    /// <param name="requests">LocationImage requests.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Guid>> BulkCreate(IEnumerable<LocationImageSource> requests, CancellationToken token = default);

    /// <summary>
    /// Updates a locationImage.
    /// </summary>
    /// <param name="request">LocationImage request.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Update(LocationImageSource request, CancellationToken token = default);

    /// <summary>
    /// Deletes a locationImage.
    /// </summary>
    /// <param name="id">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>True if the entity is found and deleted; false otherwise.</returns>
    Task<bool> Delete(Guid id, CancellationToken token = default);

    /// <summary>
    /// Gets a location image.
    /// </summary>
    /// <param name="id">LocationImage id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<LocationImageSource> Get(Guid id, CancellationToken token = default);

    /// <summary>
    /// Gets location image with their segements in filtered order.
    /// </summary>
    /// <param name="filter">LocationImage request filter.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<LocationImage>> GetAll(LocationImageRequestFilter filter, CancellationToken token = default);

    /// <summary>
    /// Gets the location image modified date.
    /// </summary>
    /// <param name="id">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<DateTime> GetModifiedDate(Guid id, CancellationToken token = default);

    /// <summary>
    /// Gets the location image details from the metadata table.
    /// </summary>
    /// <param name="id">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<LocationImageSource> GetDetails(Guid id, CancellationToken token = default);
}
