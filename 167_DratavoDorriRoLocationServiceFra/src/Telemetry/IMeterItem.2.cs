using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Telemetry meter item.
/// </summary>
public interface IMeterItem
{
    /// <summary>
    /// The meter name without the DRATAVO prefix.
    /// </summary>
    public string ShortName { get; }

    /// <summary>
    /// Full meter's name in the dot-notation, i.e. "DRATAVO.DorriRo.LocationService.API.Telemetry.{ShortName}".
    /// </summary>
    public string FullName { get; }

    /// <summary>
    /// The meter itself.
    /// </summary>
    public Meter Meter { get; }
}
