using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

/// <summary>
/// Aruba Response to iterate in a generic way
/// </summary>
/// <typeparam name="T">Type of item to iterate</typeparam>
internal interface IArubaResponse<out T>
{
    /// <summary>
    /// Total count of items in Aruba
    /// </summary>
    int TotalCount { get; }

    /// <summary>
    /// Iterable to access items
    /// </summary>
    IReadOnlyList<T> Items { get; }
}
