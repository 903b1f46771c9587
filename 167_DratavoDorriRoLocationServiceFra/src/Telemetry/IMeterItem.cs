using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Defines a structure for representing a named meter item used for telemetry tracking or monitoring.
/// </summary>
public interface IMeterItem
{
    /// <summary>
    /// Gets the short name of the telemetry counter.
    /// </summary>
    string ShortName { get; }

    /// <summary>
    /// Gets the full name of the telemetry counter, combining the meter name and short name.
    /// </summary>
    string FullName { get; }

    /// <summary>
    /// Gets the meter that this item is associated with.
    /// </summary>
    Meter Meter { get; }
}
