using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// Configuration for the position filtering pipeline.
/// </summary>
public record FilteringPipelineCachingConfig
{
    /// <summary>
    /// Both settings reject values below 1 second when bound.
    /// </summary>
    private const int UpdateDevicePropertyIntervalSecondsMinValue = 1;
    private const int CacheExpirationRandomOffsetSecondsMinValue = 1;

    /// <summary>
    /// Defaults: 600 s property refresh interval and 300 s maximum expiration offset.
    /// </summary>
    private readonly int _updateDevicePropertyIntervalSeconds = 600;
    private readonly int _cacheExpirationRandomOffsetSeconds = 300;

    /// <summary>
    /// Gets or sets the interval between device property value updates periodically fetched from the DorriRo Database.
    /// </summary>
    public int UpdateDevicePropertyIntervalSeconds
    {
        get => _updateDevicePropertyIntervalSeconds;
        // Validated on init so bad configuration fails at bind time instead of later producing a
        // zero TTL.
        init
        {
            ConfigSettingsValidator.Validate(value, UpdateDevicePropertyIntervalSecondsMinValue);
            _updateDevicePropertyIntervalSeconds = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether it should fetch all DorriRo devices from the database on startup instead of on every single propert value update.
    /// </summary>
    public bool CacheMcDevicesOnStartup { get; init; }

    /// <summary>
    /// Gets or sets the maximum random offset, in seconds, added to cache expiration to prevent simultaneous refreshes.
    /// </summary>
    public int CacheExpirationRandomOffsetSeconds
    {
        get => _cacheExpirationRandomOffsetSeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, CacheExpirationRandomOffsetSecondsMinValue);
            _cacheExpirationRandomOffsetSeconds = value;
        }
    }
}
