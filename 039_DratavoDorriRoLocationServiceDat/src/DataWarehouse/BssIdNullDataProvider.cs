/*
 * Implements IBssIdDataProvider for a context without access to its database. Every method throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

public class BssIdNullDataProvider : IBssIdDataProvider
{
    /// <summary>
    /// The method is not async, so the exception is thrown at the call itself, not when the
    /// returned task is awaited.
    /// </summary>
    public Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetAllDataWarehouseBssIds(CancellationToken token)
    {
        throw new InvalidOperationException($"{nameof(BssIdNullDataProvider)} was created as there is no access to its required database. This provider cannot be used in this context.");
    }

    public Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetSpecificDataWarehouseBssIds(IReadOnlyCollection<byte[]> ids, CancellationToken token)
    {
        throw new InvalidOperationException($"{nameof(BssIdNullDataProvider)} was created as there is no access to its required database. This provider cannot be used in this context.");
    }
}
