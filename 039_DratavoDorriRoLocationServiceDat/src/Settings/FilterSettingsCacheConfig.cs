/*
 * Holds the filter settings cache refresh interval in seconds, which defaults to 60 and is checked
 * against a minimum of 1 whenever it is set through the initializer.
 */
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.Database.Access.Settings;

/// <summary>
/// The <c>FilterSettingsCacheConfig.</c> class.
/// </summary>
public record FilterSettingsCacheConfig
{
    /// <summary>
    /// Lower bound handed to the validator; null is passed where a maximum would go.
    /// </summary>
    private const int FilterSettingsCacheUpdateIntervalSecondsMinValue = 1;

    private readonly int _filterSettingsCacheUpdateIntervalSeconds = 60;

    /// <summary>
    /// Gets filter settings cache update interval.
    /// </summary>
    /// <value> The <c> FilterSettingsCacheUpdateIntervalSeconds </c> .</value>
    public int FilterSettingsCacheUpdateIntervalSeconds
    {
        get => _filterSettingsCacheUpdateIntervalSeconds;
        init
        {
            // Checks the incoming value before it is stored in the backing field.
            ConfigSettingsValidator.Validate(
                            value,
                            FilterSettingsCacheUpdateIntervalSecondsMinValue,
                            null,
                            nameof(FilterSettingsCacheUpdateIntervalSeconds));

            _filterSettingsCacheUpdateIntervalSeconds = value;
        }
    }
}
