using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

/// <summary>
/// Operations handling for the access point table.
/// </summary>
public interface IAccessPointRepository
{
    /// <summary>
    /// Return access point by its id.
    /// </summary>
    /// <param name="accessPointId">AccessPoint id.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>The AccessPoint model.</returns>
    Task<AccessPoint> GetById(Guid accessPointId, CancellationToken token = default);

    /// <summary>
    /// Creates an access point.
    /// </summary>
    /// <param name="request">AccessPoint request.</param>
    /// <param name="locationImageId">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Guid> Create(AccessPoint request, Guid? locationImageId, CancellationToken token = default);

    /// <summary>
    /// Import new access points.
    /// </summary>
    /// <param name="accessPoints">AccessPoint request.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>BulkAccessPointConflictResolution details.</returns>
    Task<BulkAccessPointConflictResolution> ImportBulk(IEnumerable<AccessPoint> accessPoints, CancellationToken token = default);

    /// <summary>
    /// Creates the bulk access points.
    /// </summary>
    /// <param name="request">AccessPoint request.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Guid>> BulkCreate(IList<AccessPointBulkModel> request, CancellationToken token = default);

    /// <summary>
    /// Updates an access point.
    /// </summary>
    /// <param name="request">AccessPoint request.</param>
    /// <param name="locationImageId">Location image id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Update(AccessPoint request, Guid? locationImageId, CancellationToken token = default);

    /// <summary>
    /// Deletes an access point.
    /// </summary>
    /// <param name="id">AccessPoint id.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>True if the entity is found and deleted; false otherwise.</returns>
    Task<bool> Delete(Guid id, CancellationToken token = default);

    /// <summary>
    /// Gets the access points associated with location image.
    /// </summary>
    /// <param name="locationImageId"> locationImageId.</param>
    /// <param name="token">Cancellation token.</param>
    Task<List<AccessPoint>> GetByLocationImageId(Guid locationImageId, CancellationToken token = default);

    /// <summary>
    /// Gets all the BssIds associated with all access points.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    Task<List<BssIdInfo>> GetAllBssIds(CancellationToken token = default);

    /// <summary>
    /// Determines whether a bssId is unique in the database.
    /// </summary>
    /// <param name="bssId">bssId.</param>
    /// <param name="token">Cancellation token.</param>
    Task<BssIdUniqueInfo> IsBssIdValueUnique(string bssId, CancellationToken token = default);
}
