using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

/// <summary>
/// Operations handling for the camera table.
/// </summary>
public interface ICameraRepository
{
    /// <summary>
    /// Return camera by its id.
    /// </summary>
    /// <param name="cameraId">Camera id.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>The Camera model.</returns>
    Task<Camera> GetById(Guid cameraId, CancellationToken token = default);

    /// <summary>
    /// Creates a camera.
    /// </summary>
    /// <param name="camera">Camera camera.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Guid> Create(Camera camera, CancellationToken token = default);

    /// <summary>
    /// Creates the bulk cameras.
    /// </summary>
    /// <param name="requests">Camera requests.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IDictionary<int, Guid>> BulkCreate(IEnumerable<CameraBulkModel> requests, CancellationToken token = default);

    /// <summary>
    /// Updates a camera.
    /// </summary>
    /// <param name="camera">Camera camera.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Update(Camera camera, CancellationToken token = default);

    /// <summary>
    /// Deletes a camera.
    /// </summary>
    /// <param name="id">Camera id.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>True if the entity is found and deleted; false otherwise.</returns>
    Task<bool> Delete(Guid id, CancellationToken token = default);

    /// <summary>
    /// Gets the cameras with the supplied xcs Id.
    /// </summary>
    /// <param name="xcsId">xcsId.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Camera>> GetCamerasByXcsId(int xcsId, CancellationToken token = default);

    /// <summary>
    /// Gets the cameras with the supplied xva Id.
    /// </summary>
    /// <param name="xvaId">xvaId.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Camera>> GetCamerasByXvaId(int xvaId, CancellationToken token = default);

    /// <summary>
    /// Gets the cameras associated with location image.
    /// </summary>
    /// <param name="locationImageId">locationImageId.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<Camera>> GetByLocationImageId(Guid locationImageId, CancellationToken token = default);

    /// <summary>
    /// Gets the camera names that already exist.
    /// </summary>
    /// <param name="cameraNameUniqueModels">The camera names to check.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlySet<CameraNameUniqueModel>> GetExistingCameraNames(List<CameraNameUniqueModel> cameraNameUniqueModels, CancellationToken token = default);

    /// <summary>
    /// Gets all the xvas from the cook database.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<CookDatabaseXvaModel>> GetAllXvaFromCookDatabase(CancellationToken token = default);
}
