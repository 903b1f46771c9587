/*
 * Implements both live view position interfaces for a context without access to the database. Each
 * overload throws InvalidOperationException directly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

public class LiveViewPositionNullDataProvider : ILiveViewPositionDataProvider, ILiveViewPositionRepository
{
    /// <summary>
    /// Because the method is not async, the exception escapes at the call rather than inside a
    /// returned task. A repository that awaits this call inside its own async method turns it into
    /// a faulted task instead.
    /// </summary>
    public Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime toDate, CancellationToken token = default)
    {
        throw new InvalidOperationException($"{nameof(LiveViewPositionNullDataProvider)} was created as there is no access to its required database. This provider cannot be used in this context.");
    }

    public Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime startTime, DateTime endTime, CancellationToken token = default)
    {
        throw new InvalidOperationException($"{nameof(LiveViewPositionNullDataProvider)} was created as there is no access to its required database. This provider cannot be used in this context.");
    }
}
