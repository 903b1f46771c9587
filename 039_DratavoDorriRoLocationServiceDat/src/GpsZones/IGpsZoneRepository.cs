using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

namespace Dratavo.DorriRo.LocationService.Database.Access.GpsZones;

/// <summary>
/// Operations handling for the GPS zone table.
/// </summary>
public interface IGpsZoneRepository
{
    /// <summary>
    /// Gets the GPS zone by its id.
    /// </summary>
    /// <param name="gpsZoneId">The gps zone id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<GpsZone> GetById(Guid gpsZoneId, CancellationToken token = default);

    /// <summary>
    /// Gets the list of all GPS zones.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    Task<IList<GpsZone>> GetAll(CancellationToken token = default);

    /// <summary>
    /// Gets the list of basic GPS zones.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    Task<IList<GpsZoneBasic>> GetAllBasic(CancellationToken token = default);

    /// <summary>
    /// Creates a GPS zone.
    /// </summary>
    /// <param name="gpsZone">A GPS zone.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Guid> Create(GpsZone gpsZone, CancellationToken token = default);

    /// <summary>
    /// Updates a GPS zone.
    /// </summary>
    /// <param name="gpsZone">A GPS zone.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Update(GpsZone gpsZone, CancellationToken token = default);

    /// <summary>
    /// Deletes a GPS zone.
    /// </summary>
    /// <param name="id">The gps zone id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Delete(Guid id, CancellationToken token = default);
}
