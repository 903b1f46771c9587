/*
 * Forwards both offline-position queries unchanged to the injected ILiveViewPositionDataProvider.
 * With the database-backed provider, results come from stored procedures. With the null provider,
 * every call fails with InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Provides live view position data.
/// </summary>
internal sealed class LiveViewPositionRepository : ILiveViewPositionRepository
{
    private readonly ILiveViewPositionDataProvider _dataProvider;

    /// <summary>
    /// Construct a repository using the given data provider.
    /// </summary>
    /// <param name="dataProvider">Provides backend data.</param>
    public LiveViewPositionRepository(ILiveViewPositionDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime toDate, CancellationToken token = default)
    {
        // Awaiting inside an async method means that an exception thrown synchronously by the
        // provider is captured in this method's task. It does not escape the call.
        return await _dataProvider.GetOfflinePositionData(sessionId, toDate, token);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime startTime, DateTime endTime, CancellationToken token = default)
    {
        return await _dataProvider.GetOfflinePositionData(sessionId, startTime, endTime, token);
    }
}
