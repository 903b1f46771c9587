/*
 * Hands every floor statistics read and write straight to the injected
 * IFloorStatisticsDataProvider, with no caching, validation or transformation. Results and
 * exceptions come from the provider unchanged.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Statistics;

internal sealed class FloorStatisticsRepository(IFloorStatisticsDataProvider dataProvider) : IFloorStatisticsRepository
{
    private readonly IFloorStatisticsDataProvider _dataProvider = dataProvider;

    public async Task<ICollection<FloorStatistics>> GetAll(CancellationToken token = default)
    {
        return await _dataProvider.GetAll(token);
    }

    public async Task<FloorStatistics?> GetFloorStatisticsById(Guid locationId, CancellationToken token = default)
    {
        return await _dataProvider.GetFloorStatisticsById(locationId, token);
    }

    public async Task SaveAll(IEnumerable<FloorStatistics> value, CancellationToken token = default)
    {
        // A null argument makes the provider throw synchronously. Inside this async method that
        // surfaces as a faulted task instead.
        await _dataProvider.SaveAll(value, token);
    }
}
