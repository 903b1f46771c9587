namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Operations handling for the data warehouse BssIds.
/// </summary>
public interface IBssIdRepository
{
    /// <summary>
    /// Gets the BssIds with the given ids from the data warehouse.
    /// </summary>
    /// <param name="ids">The BssId ids.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetSpecificDataWarehouseBssIds(IReadOnlyCollection<byte[]> ids, CancellationToken token);
}
