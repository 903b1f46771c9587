using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Cleanup;

/// <summary>
/// Represents the current configuration of the Cleanup Service
/// </summary>
/// <param name="RawDataExpiryIntervalSeconds">
/// The amount of time in seconds between function invocations (1 day = 86400 seconds).
/// When set to 0, the value of the longest interval of Live View dateWindow permitted in the application is set to this configuration value. This value is subtracted from the current
/// datetime in order to remove holes from raw data that is too old. Older raw data is not allowed to display in Live View.<value>Default 259200 (3 days)</value>
/// </param>
/// <param name="LastKnownPositionsExpiryIntervalSeconds">
/// The amount of time in seconds between function invocations (1 day = 86400 seconds).
/// When set to 0, the value of RawDataExpiryIntervalSeconds configuration variable is assumedd as the remove expired data interval time.
/// In order to remove holes from last known position data that is too old.<value>Default 259200 (3 days)</value>.
/// </param>
/// <param name="RawDataPointsToKeep">
/// The amount of raw data points to keep during cleanup cycles. This value is used when deleting <term> Raw Position </term> data so there are always data to show. Used in both <term>Managed</term> and <term>Unmanaged</term> data.
/// A value of zero indicates keeping all not expired <term> Raw Position </term> data.
/// </param>
/// <param name="CleanupFrequencySeconds">
/// The amount of time in seconds between function invocations (1 day = 86400 seconds).
/// When set to 0, Cleanup Cycle is run every 5 minutes (300 seconds).
/// This parameter is used to configure frequency of removal of expired and denied data from the database, as well as frequency of data compression cycles.
/// </param>
/// <param name="TrajectoryCompressAngle">
/// The Angle Value to disqualify indentical points in the input set of points for unmanaged data compression That is a pre-compression step.
/// If it is set to 0 or 180 will be set to 180 default value and doesn't disable or rename to next point.
/// A valid value must be an integer value between 0 and 180.
/// </param>
/// <param name="DecimationLimit">
/// The maximum distance allowed between points in a position trajectory. A list or sequence of positions (trajectory) in this context refers to movement or progression of a raw data point across the map.
/// It is used to determine whether a given position point should be removed when compressing raw data.
/// The smaller the value of this parameter the farther away the successive points in a position trajectory are from the first one.
/// The larger the value, the less spread out they are.
/// A value of 0 indicates no max distance limit. Do not use negative values.
/// </param>
/// <param name="DecimationTimeLimit">
/// The Time Interval Value to distinguish points in the input set of points for managed data compression That is a pre-compression step. This value is stored in seconds.
/// If it is set to 0 it will be considered and handled as 1 second and doesn't disable or rename to next valid point.
/// A valid value must be an integer value that is greater than zero.
/// </param>
/// <param name="DecimationFactor">
/// This is the factor by which neighboring points are aggregated in the decimation step.
/// This value is both a)used as M in M:1 decimation for managed data and b) used as factor for neighboring points aggregation.
/// Valid values are any integer between 1 to 2.
/// </param>
/// <param name="MedianFilterWindowSize">
/// The number of neighbors to both sides to check,
/// the larger the number, the more aggressively the algorithm will try to reduce the noise in the data.
/// 1 or 0 disables the median filter. Higher values specify the number of neighboring points to look at when filtering.
/// The maximum value is implementation-defined.
/// Positive odd numbers are recommended to avoid bias.
/// </param>
/// <param name="LinearFilterWeights">
/// Dot product of neighboring positions return new position.
/// Set to null or empty to disable this filter.
/// </param>
public record CleanupConfiguration
{
    /// <summary>
    /// Every init setter below passes its value to ConfigSettingsValidator with these bounds before
    /// storing it. Each range check therefore runs whenever the record is built, including on
    /// reload.
    /// </summary>
    private const int RawDataExpiryIntervalSecondsMinValue = 1;
    private const int LastKnownPositionsExpiryIntervalSecondsMinValue = 1;
    internal const int RawDataExpiryIntervalSecondsDefaultValue = 259200;
    internal const int LastKnownPositionsExpiryIntervalSecondsDefaultValue = 259200;
    private const int RawDataPointsToKeepMinValue = 0;
    private const int RawDataPointsToKeepDefaultValue = 100;
    private const int CleanupFrequencySecondsMinValue = 1;
    internal const int CleanupFrequencySecondsDefaultValue = 600;
    internal const int TrajectoryCompressAngleMinValue = 0;
    internal const int TrajectoryCompressAngleMaxValue = 180;
    internal const int TrajectoryCompressAngleDefaultValue = 160;
    private const double DecimationLimitMinValue = 0;
    internal const double DecimationLimitDefaultValue = 2;
    private const int DecimationPointsToKeepMinValue = 0;
    internal const int DecimationPointsToKeepDefaultValue = 0;
    private const int MedianFilterWindowSizeMinValue = 0;
    internal const int MedianFilterWindowSizeDefaultValue = 0;
    /// <summary>
    /// A single shared empty array is the default. Do not write into it.
    /// </summary>
    internal static readonly double[] LinearFilterWeightsDefaultValue = [];
    internal const double DecimationTimeLimitMinValue = 0;
    internal const double DecimationTimeLimitDefaultValue = 0;
    internal const int DecimationFactorMinValue = 1;
    internal const int DecimationFactorMaxValue = 2;
    internal const int DecimationFactorDefaultValue = 1;

    /// <summary>
    /// Fields start at their defaults, so settings absent from configuration keep these values. An
    /// init setter runs only for values that are actually assigned.
    /// </summary>
    private readonly int _rawDataExpiryIntervalSeconds = RawDataExpiryIntervalSecondsDefaultValue;
    private readonly int _lastKnownKnownPositionsExpiryIntervalSeconds = LastKnownPositionsExpiryIntervalSecondsDefaultValue;
    private readonly int _rawDataPointsToKeep = RawDataPointsToKeepDefaultValue;
    private readonly int _cleanupFrequencySeconds = CleanupFrequencySecondsDefaultValue;
    private readonly int _trajectoryCompressAngle = TrajectoryCompressAngleDefaultValue;
    private readonly double _decimationLimit = DecimationLimitDefaultValue;
    private readonly int _decimationPointsToKeep = DecimationPointsToKeepDefaultValue;
    private readonly int _medianFilterWindowSize = MedianFilterWindowSizeDefaultValue;
    private readonly double _decimationTimeLimit = DecimationTimeLimitDefaultValue;
    private readonly int _decimationFactor = DecimationFactorDefaultValue;

    public int RawDataExpiryIntervalSeconds
    {
        get => _rawDataExpiryIntervalSeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, RawDataExpiryIntervalSecondsMinValue);
            _rawDataExpiryIntervalSeconds = value;
        }
    }

    public int LastKnownPositionsExpiryIntervalSeconds
    {
        get => _lastKnownKnownPositionsExpiryIntervalSeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, LastKnownPositionsExpiryIntervalSecondsMinValue);
            _lastKnownKnownPositionsExpiryIntervalSeconds = value;
        }
    }

    public int RawDataPointsToKeep
    {
        get => _rawDataPointsToKeep;
        init
        {
            ConfigSettingsValidator.Validate(value, RawDataPointsToKeepMinValue);
            _rawDataPointsToKeep = value;
        }
    }

    public int CleanupFrequencySeconds
    {
        get => _cleanupFrequencySeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, CleanupFrequencySecondsMinValue);
            _cleanupFrequencySeconds = value;
        }
    }

    public int TrajectoryCompressAngle
    {
        get => _trajectoryCompressAngle;
        init
        {
            // Unlike most settings, the angle has both a lower and an upper bound (0 to 180).
            ConfigSettingsValidator.Validate(value, TrajectoryCompressAngleMinValue, TrajectoryCompressAngleMaxValue);
            _trajectoryCompressAngle = value;
        }
    }

    public double DecimationLimit
    {
        get => _decimationLimit;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationLimitMinValue);
            _decimationLimit = value;
        }
    }

    public int DecimationPointsToKeep
    {
        get => _decimationPointsToKeep;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationPointsToKeepMinValue);
            _decimationPointsToKeep = value;
        }
    }

    public double DecimationTimeLimit
    {
        get => _decimationTimeLimit;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationTimeLimitMinValue);
            _decimationTimeLimit = value;
        }
    }

    public int DecimationFactor
    {
        get => _decimationFactor;
        init
        {
            // Bounded to the 1 to 2 range.
            ConfigSettingsValidator.Validate(value, DecimationFactorMinValue, DecimationFactorMaxValue);
            _decimationFactor = value;
        }
    }

    public int MedianFilterWindowSize
    {
        get => _medianFilterWindowSize;
        init
        {
            ConfigSettingsValidator.Validate(value, MedianFilterWindowSizeMinValue);
            _medianFilterWindowSize = value;
        }
    }

    /// <summary>
    /// This is the only setting with no validation. Null can be assigned; CleanupService replaces
    /// null with an empty array.
    /// </summary>
    public double[] LinearFilterWeights { get; init; } = LinearFilterWeightsDefaultValue;
}
