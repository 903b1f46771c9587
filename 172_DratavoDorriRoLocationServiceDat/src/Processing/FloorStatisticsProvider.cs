/*
 * Builds per-floor device counts from the devices the position cache reports as visible, producing
 * one statistics record for each floor that has at least one such device.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

internal sealed class FloorStatisticsProvider(IDevicePositionCache source) : IFloorStatisticsProvider
{
    private readonly IDevicePositionCache _source = source;

    public IEnumerable<FloorStatistics> GetStatistics()
    {
        // Taken once per call, so every record built from this call carries the same ModifiedDate.
        var changedAt = DateTime.UtcNow;
        var positions = _source.GetVisibleDevices(includeInvisible: false);
        // Each group folds into a tuple of connected, managed and total counts, so Item1 is
        // connected, Item2 is managed and Item3 is total; e.g. three devices with one connected
        // and two managed give (1, 2, 3).
        return positions.GroupBy(item => item.InternalFloorId, item => new { item.IsManaged, item.IsConnected })
            .Select(group => new
            {
                LocationId = group.Key,
                Counts = group.Aggregate((ConnectedTotal: 0, ManagedTotal: 0, AllTotal: 0), (s, a) =>
                    (s.ConnectedTotal + (a.IsConnected ? 1 : 0), s.ManagedTotal + (a.IsManaged ? 1 : 0), s.AllTotal + 1))
            })
            .Select(group => new FloorStatistics
            {
                LocationId = group.LocationId,
                Devices = new()
                {
                    ManagedDevices = group.Counts.Item2,
                    ConnectedDevices = group.Counts.Item1,
                    TotalDevices = group.Counts.Item3,
                    ModifiedDate = changedAt
                },
                SmartObjects = new()
            });
    }
}
