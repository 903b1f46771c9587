using System.Collections;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

/// <summary>
///     A sorted collection that has a maximum size limit.
/// </summary>
public sealed class LimitedSizeSortedDevicePositionSet : IEnumerable<DevicePosition>
{
    private readonly int _size;
    private readonly SortedSet<DevicePosition> _items;

    /// <summary>
    ///     Initializes a new instance of the <see cref="LimitedSizeSortedDevicePositionSet"/> class.
    /// </summary>
    /// <param name="size">The maximum size of the collection.</param>
    /// <exception cref="ArgumentException">Thrown when size is less than 1.</exception>
    public LimitedSizeSortedDevicePositionSet(int size)
    {
        if (size < 1)
        {
            throw new ArgumentException("size must be greater than zero");
        }

        _size = size;
        _items = new SortedSet<DevicePosition>(new DevicePositionTimeComparer());
    }

    /// <summary>
    ///     Tries to add the specified device position to the collection.
    /// </summary>
    /// <param name="newPosition">The device position to add.</param>
    internal void Add(DevicePosition newPosition)
    {
        // Contains uses the time comparer, so a position with an already stored timestamp is
        // ignored even if its other data differs.
        if (_items.Contains(newPosition))
        {
            return;
        }

        if (_items.Count < _size)
        {
            _items.Add(newPosition);
            return;
        }

        var min = _items.Min;
        // When full, a position not newer than the oldest kept one is dropped; with size 1 only
        // strictly newer positions replace the stored one.
        if (_items.Comparer.Compare(newPosition, min) <= 0)
        {
            return;
        }

        // Evicting the oldest keeps the count at most the limit and retains the newest positions.
        _items.Remove(min);
        _items.Add(newPosition);
    }

    /// <inheritdoc/>
    public IEnumerator<DevicePosition> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
