/*
 * Holds two intervals in seconds: a statistics update interval that defaults to 300 and a
 * telemetry update interval that defaults to 1. Each setter passes the value to the validator with
 * a minimum of 1 before storing it.
 */
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

public record FloorStatisticsSettings
{
    private const int FloorStatisticsTelemetryUpdateIntervalSecondsMinValue = 1;
    /// <summary>
    /// Internal rather than private, so other code in the assembly can use the same minimum.
    /// </summary>
    internal const int FloorStatisticsUpdateIntervalSecondsMinValue = 1;

    private int _floorStatisticsUpdateIntervalSeconds = 300;
    private int _floorStatisticsTelemetryUpdateIntervalSeconds = 1;

    public int FloorStatisticsUpdateIntervalSeconds
    {
        get => _floorStatisticsUpdateIntervalSeconds;
        set
        {
            ConfigSettingsValidator.Validate(value, minValue: FloorStatisticsUpdateIntervalSecondsMinValue);
            _floorStatisticsUpdateIntervalSeconds = value;
        }
    }

    public int FloorStatisticsTelemetryUpdateIntervalSeconds
    {
        get => _floorStatisticsTelemetryUpdateIntervalSeconds;
        set
        {
            ConfigSettingsValidator.Validate(value, minValue: FloorStatisticsTelemetryUpdateIntervalSecondsMinValue);
            _floorStatisticsTelemetryUpdateIntervalSeconds = value;
        }
    }
}
