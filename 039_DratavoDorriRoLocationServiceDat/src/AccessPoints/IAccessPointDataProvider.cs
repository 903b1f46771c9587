using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

/// <summary>
/// Defines a contract for the access point data provider.
/// </summary>
public interface IAccessPointDataProvider
{
    /// <summary>
    /// Find conflicts for the accesspoint being imported.
    /// </summary>
    /// <param name="importedAccessPoints">AccessPoint data.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>The conflict resolution.</returns>
    Task<BulkAccessPointConflictResolution> ResolveConflictsForImportedAccessPoints(IEnumerable<AccessPointDataModel> importedAccessPoints, CancellationToken token = default);
}
