/*
 * Orders device positions by timestamp, with null ranked below any position; the sorted position
 * set and the cache's latest-position lookup both rely on this order.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

/// <inheritdoc />
public class DevicePositionTimeComparer : IComparer<DevicePosition?>
{
    /// <inheritdoc />
    public int Compare(DevicePosition? x, DevicePosition? y)
    {
        
        if (ReferenceEquals(x, y))
        {
            return 0;
        }
        
        if (x == null)
        {
            return -1;
        }

        if (y == null)
        {
            return 1;
        }
        
        // Distinct positions with equal DateTime compare as 0, so a SortedSet using this comparer
        // treats them as duplicates.
        return x.TimedPosition.DateTime.CompareTo(y.TimedPosition.DateTime);
    }
}
