/*
 * Holds the location inspector options, which are bound from the "LocationInspector" section.
 * LocationCacheTimeoutSeconds defaults to 120 unless bound. A
 * ServiceInstanceHistoryCacheTimeoutSeconds of 0 or less makes HistoryProvider use
 * LiveViewWindowSize.Maximum instead.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService;

public record LocationInspectorConfiguration
{
    private readonly int _liveViewTimeoutInSeconds;

    [ExcludeFromCodeCoverage(Justification = "Line coverage for field initializer lines seems to be wrongly calculated by Coverlet. The issue is under investigation.")]
    public LocationInspectorConfiguration()
    {
        LocationCacheTimeoutSeconds = 120;
    }

    /// <summary>
    /// Stored in _liveViewTimeoutInSeconds and settable only at initialization.
    /// </summary>
    public int ConnectionTimeoutSeconds {
        get => _liveViewTimeoutInSeconds;
        init => _liveViewTimeoutInSeconds = value;
    }

    public int ServiceInstanceHistoryCacheTimeoutSeconds { get; init; }

    public int LocationCacheTimeoutSeconds { get; init; }
}
