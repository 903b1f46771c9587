using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Handles all read operations associated with access points from the data warehouse.
/// </summary>
public sealed class BssIdRepository : IBssIdRepository
{
    /// <summary>
    /// Reads go through the provider, which may be the throwing null provider when the warehouse is
    /// unavailable.
    /// </summary>
    private readonly IBssIdDataProvider _dataProvider;

    /// <summary>
    /// Default constructor
    /// </summary>
    /// <param name="dataProvider">A data provider to get BSSIDs from a data warehouse external to the database.</param>
    public BssIdRepository(IBssIdDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    /// <summary>
    /// Only the specific-id lookup is exposed; the full listing is not reachable through this
    /// repository.
    /// </summary>
    public async Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetSpecificDataWarehouseBssIds(IReadOnlyCollection<byte[]> ids, CancellationToken token)
    {
        return await _dataProvider.GetSpecificDataWarehouseBssIds(ids, token);
    }
}
