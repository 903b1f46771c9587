using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

/// <summary>
/// Defines a contract for reading the xvas from the cook database.
/// </summary>
public interface ICookXvaDataProvider
{
    /// <summary>
    /// Gets all the xvas from the cook database.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<CookDatabaseXvaModel>> GetAllXvasFromCookDatabase(CancellationToken token);
}
