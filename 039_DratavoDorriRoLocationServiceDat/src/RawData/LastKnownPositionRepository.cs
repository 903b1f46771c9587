/*
 * Fronts ILastKnownPositionDataProvider for callers, forwarding each call with its arguments
 * unchanged and adding debug logging around it. It does no validation, caching or mapping of its
 * own, so empty or invalid input follows the provider's rules: empty lists for bad searches, null
 * for a blank id, and false when nothing is written.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

internal sealed class LastKnownPositionRepository : ILastKnownPositionRepository
{
    private readonly ILastKnownPositionDataProvider _dataProvider;
    private readonly ILogger<LastKnownPositionRepository> _logger;

    public LastKnownPositionRepository(ILastKnownPositionDataProvider dataProvider, ILogger<LastKnownPositionRepository> logger)
    {
        _dataProvider = dataProvider;
        _logger = logger;
    }

    public async Task<IReadOnlyList<NearbyIndoorPosition>> GetNearbyIndoorPositions(SearchNearbyDevicesRequest searchRequest, CancellationToken cancellationToken)
    {
        // The request fields are logged before the provider validates them, so NaN or infinite
        // coordinates still appear in this line even though the search then returns an empty list.
        _logger.LogDebug("Search for nearby positions at {Latitude} : {Longitude} in {Radius} radius.", searchRequest.Latitude, searchRequest.Longitude, searchRequest.Radius);
        var result = await _dataProvider.SearchPositions(searchRequest, cancellationToken);
        _logger.LogDebug("Search for nearby positions at {Latitude} : {Longitude} in {Radius} radius, {Count} found.", searchRequest.Latitude, searchRequest.Longitude, searchRequest.Radius, result.Count);
        return result;
    }

    public async Task<IndoorPosition?> GetLastKnownIndoorPosition(string mcDeviceId, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Get Last Known Positions for {McDeviceId} device.", mcDeviceId);
        var result = await _dataProvider.GetPosition(mcDeviceId, cancellationToken);
        // The result is null when the id is null or empty, or when the query returns no row.
        _logger.LogDebug("Last Known Position obtained {Result}", result);
        return result;
    }

    public async Task<IReadOnlyList<IndoorPosition>> GetAllLastKnownIndoorPositions(IEnumerable<string> mcDeviceIds, CancellationToken token)
    {
        var result = await _dataProvider.GetAllPositions(mcDeviceIds, token);
        // The count reflects deduplicated, non-blank ids that the database matched, which can be
        // fewer than the ids passed in.
        _logger.LogDebug("Last Known Positions obtained for {Count} devices.", result.Count);
        return result;
    }

    public async Task<bool> ProcessNewData(IEnumerable<LastKnownPosition> items, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Process new data.");
        // The returned flag is false when no row with valid coordinates reached the database.
        return await _dataProvider.ProcessNewData(items, cancellationToken);
    }

    public async Task<int> DeleteExpiredData(int intervalSeconds, CancellationToken token)
    {
        _logger.LogDebug("Delete old Last Known Positions which are older than {IntervalSeconds} seconds.", intervalSeconds);
        // The returned number is whatever the provider reports from the delete procedure, passed
        // through unchanged.
        return await _dataProvider.DeleteExpiredData(intervalSeconds, token);
    }
}
