namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Defines a contract for reading the data warehouse BssIds.
/// </summary>
public interface IBssIdDataProvider
{
    /// <summary>
    /// Gets all the BssIds from the data warehouse.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetAllDataWarehouseBssIds(CancellationToken token);

    /// <summary>
    /// Gets the BssIds with the given ids from the data warehouse.
    /// </summary>
    /// <param name="ids">The BssId ids.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetSpecificDataWarehouseBssIds(IReadOnlyCollection<byte[]> ids, CancellationToken token);
}
