namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Controllers;

/// <summary>
/// Configuration settings for caching the ExtremeAdapter.
/// </summary>
public class ExtremePositionCachingConfig
{
    /// <summary>
    /// The interval (in seconds) for caching device events.
    /// </summary>
    public int CacheExtremeClientDeviceIntervalSeconds { get; init; } = 120;
}
