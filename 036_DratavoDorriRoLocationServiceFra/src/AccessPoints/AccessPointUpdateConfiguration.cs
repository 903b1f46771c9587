using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Represents configuration settings for access point update operations, including frequency and cooldown period.
/// </summary>
/// <remarks>Use this record to specify how often access point updates are processed and the minimum interval
/// between consecutive update operations. Values less than or equal to zero fall back to the default values.
/// </remarks>
public sealed record AccessPointUpdateConfiguration
{
    /// <summary>
    /// 86400 seconds is 24 × 60 × 60, one run a day; this value is also what a zero or negative
    /// setting turns into.
    /// </summary>
    internal const int DefaultAccessPointsUpdateFrequencyInSeconds = 86400; //24 hrs
    /// <summary>
    /// 300 seconds is 5 × 60, five minutes between updates.
    /// </summary>
    internal const int DefaultAccessPointsCoolDownPeriodInSeconds = 300; //5 minutes
    /// <summary>
    /// Field initializers keep the defaults when the property is never set during initialization,
    /// since the init accessor then never runs.
    /// </summary>
    private readonly int _accessPointsUpdateFrequencyInSeconds = DefaultAccessPointsUpdateFrequencyInSeconds;
    private readonly int _accessPointsCoolDownPeriodInSeconds = DefaultAccessPointsCoolDownPeriodInSeconds;

    /// <summary>
    /// Gets the interval, in seconds, at which access point updates are scheduled.
    /// </summary>
    public int AccessPointsUpdateFrequencyInSeconds
    {
        get => _accessPointsUpdateFrequencyInSeconds;
        // Zero or negative input falls back to the default rather than failing, so a bound value
        // of 0 or -1 becomes 86400.
        init => _accessPointsUpdateFrequencyInSeconds = value <= 0 ? DefaultAccessPointsUpdateFrequencyInSeconds : value;
    }

    /// <summary>
    /// Gets the minimum time, in seconds, to wait between consecutive access point updates.
    /// </summary>
    /// <remarks>This cooldown period helps prevent excessive or rapid updates to access point data. A value
    /// less than or equal to zero falls back to the default cooldown period.</remarks>
    public int AccessPointsCoolDownPeriodInSeconds
    {
        get => _accessPointsCoolDownPeriodInSeconds;
        // Same fallback rule: 0 or any negative value becomes 300.
        init => _accessPointsCoolDownPeriodInSeconds = value <= 0 ? DefaultAccessPointsCoolDownPeriodInSeconds : value;
    }
}
