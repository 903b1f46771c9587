/*
 * Holds the cleanup settings as an immutable record whose properties can only be set during
 * initialization. Each numeric setting is backed by a readonly field that starts at its default
 * constant. Its init accessor passes the new value to ConfigSettingsValidator.Validate together
 * with a minimum, and for two settings also a maximum, before storing it. A setting that is never
 * assigned therefore keeps its default without being validated. Equals, GetHashCode, ToString and
 * PrintMembers are written out by hand and read the backing fields plus LinearFilterWeights.
 */
using System.Text;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Cleanup;

/// <summary>
/// Because this is a record, a with-expression copies every field and then runs the init accessors,
/// and their validation, only for the members it names.
/// </summary>
public record CleanupConfiguration
{
    /// <summary>
    /// Both expiry intervals must be at least one second.
    /// </summary>
    private const int RawDataExpiryIntervalSecondsMinValue = 1;
    private const int LastKnownPositionsExpiryIntervalSecondsMinValue = 1;
    /// <summary>
    /// 259200 seconds is three days (3 × 86400), and both expiry intervals default to it; internal
    /// makes the defaults visible across the assembly.
    /// </summary>
    internal const int RawDataExpiryIntervalSecondsDefaultValue = 259200;
    internal const int LastKnownPositionsExpiryIntervalSecondsDefaultValue = 259200;

    /// <summary>
    /// Zero is allowed, and by default 100 raw points are kept; CleanupService passes this count to
    /// both raw-data deletions.
    /// </summary>
    private const int RawDataPointsToKeepMinValue = 0;
    private const int RawDataPointsToKeepDefaultValue = 100;

    private const int CleanupFrequencySecondsMinValue = 1;
    /// <summary>
    /// 600 seconds is ten minutes.
    /// </summary>
    internal const int CleanupFrequencySecondsDefaultValue = 600;

    /// <summary>
    /// The allowed range is 0 to 180 inclusive, with a default of 160; CleanupService later maps
    /// both 0 and 180 to 180.
    /// </summary>
    internal const int TrajectoryCompressAngleMinValue = 0;
    internal const int TrajectoryCompressAngleMaxValue = 180;
    internal const int TrajectoryCompressAngleDefaultValue = 160;

    /// <summary>
    /// DecimationLimit only has a lower bound of zero and defaults to 2.
    /// </summary>
    private const double DecimationLimitMinValue = 0;
    internal const double DecimationLimitDefaultValue = 2;

    private const int DecimationPointsToKeepMinValue = 0;
    internal const int DecimationPointsToKeepDefaultValue = 0;

    private const int MedianFilterWindowSizeMinValue = 0;
    internal const int MedianFilterWindowSizeDefaultValue = 0;

    /// <summary>
    /// DecimationTimeLimit defaults to its own minimum, zero.
    /// </summary>
    internal const double DecimationTimeLimitMinValue = 0;
    internal const double DecimationTimeLimitDefaultValue = 0;

    /// <summary>
    /// DecimationFactor is given both bounds, 1 and 2, and defaults to 1.
    /// </summary>
    internal const int DecimationFactorMinValue = 1;
    internal const int DecimationFactorMaxValue = 2;
    internal const int DecimationFactorDefaultValue = 1;

    /// <summary>
    /// This single empty array is shared as the default by every instance that leaves
    /// LinearFilterWeights unset.
    /// </summary>
    internal static readonly double[] LinearFilterWeightsDefaultValue = [];

    /// <summary>
    /// Field initializers supply the defaults, and an init accessor overwrites its field only after
    /// the validator call.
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
            // Null is passed where a maximum would go, so only the lower bound of 1 is given; this
            // runs on every init, including a with-expression naming this property.
            ConfigSettingsValidator.Validate(value, RawDataExpiryIntervalSecondsMinValue, null, nameof(RawDataExpiryIntervalSeconds));
            _rawDataExpiryIntervalSeconds = value;
        }
    }

    public int LastKnownPositionsExpiryIntervalSeconds
    {
        get => _lastKnownKnownPositionsExpiryIntervalSeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, LastKnownPositionsExpiryIntervalSecondsMinValue, null, nameof(LastKnownPositionsExpiryIntervalSeconds));
            _lastKnownKnownPositionsExpiryIntervalSeconds = value;
        }
    }

    public int RawDataPointsToKeep
    {
        get => _rawDataPointsToKeep;
        init
        {
            ConfigSettingsValidator.Validate(value, RawDataPointsToKeepMinValue, null, nameof(RawDataPointsToKeep));
            _rawDataPointsToKeep = value;
        }
    }

    public int CleanupFrequencySeconds
    {
        get => _cleanupFrequencySeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, CleanupFrequencySecondsMinValue, null, nameof(CleanupFrequencySeconds));
            _cleanupFrequencySeconds = value;
        }
    }

    public int TrajectoryCompressAngle
    {
        get => _trajectoryCompressAngle;
        init
        {
            // This is one of only two settings given an upper bound here.
            ConfigSettingsValidator.Validate(
                value,
                TrajectoryCompressAngleMinValue,
                TrajectoryCompressAngleMaxValue,
                nameof(TrajectoryCompressAngle));
            _trajectoryCompressAngle = value;
        }
    }

    public double DecimationLimit
    {
        get => _decimationLimit;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationLimitMinValue, null, nameof(DecimationLimit));
            _decimationLimit = value;
        }
    }

    public int DecimationPointsToKeep
    {
        get => _decimationPointsToKeep;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationPointsToKeepMinValue, null, nameof(DecimationPointsToKeep));
            _decimationPointsToKeep = value;
        }
    }

    public double DecimationTimeLimit
    {
        get => _decimationTimeLimit;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationTimeLimitMinValue, null, nameof(DecimationTimeLimit));
            _decimationTimeLimit = value;
        }
    }

    public int DecimationFactor
    {
        get => _decimationFactor;
        init
        {
            ConfigSettingsValidator.Validate(value, DecimationFactorMinValue, DecimationFactorMaxValue, nameof(DecimationFactor));
            _decimationFactor = value;
        }
    }

    public int MedianFilterWindowSize
    {
        get => _medianFilterWindowSize;
        init
        {
            ConfigSettingsValidator.Validate(value, MedianFilterWindowSizeMinValue, null, nameof(MedianFilterWindowSize));
            _medianFilterWindowSize = value;
        }
    }

    /// <summary>
    /// This is a plain auto-property, so unlike the numeric settings it is not validated and a null
    /// assigned here is stored as is; CleanupService turns null into an empty array.
    /// </summary>
    public double[] LinearFilterWeights { get; init; } = LinearFilterWeightsDefaultValue;

    /// <summary>
    /// Compares backing fields directly. EqualityContract keeps a derived record unequal to this
    /// type, and the doubles go through double.Equals, so two NaN values count as equal. The array
    /// goes through the default comparer, i.e. by reference, so separate arrays with the same
    /// weights make two instances unequal.
    /// </summary>
    public virtual bool Equals(CleanupConfiguration? other)
    {
        return ReferenceEquals(this, other) ||
               other is not null &&
               EqualityContract == other.EqualityContract &&
               _rawDataExpiryIntervalSeconds == other._rawDataExpiryIntervalSeconds &&
               _lastKnownKnownPositionsExpiryIntervalSeconds == other._lastKnownKnownPositionsExpiryIntervalSeconds &&
               _rawDataPointsToKeep == other._rawDataPointsToKeep &&
               _cleanupFrequencySeconds == other._cleanupFrequencySeconds &&
               _trajectoryCompressAngle == other._trajectoryCompressAngle &&
               _decimationLimit.Equals(other._decimationLimit) &&
               _decimationPointsToKeep == other._decimationPointsToKeep &&
               _medianFilterWindowSize == other._medianFilterWindowSize &&
               _decimationTimeLimit.Equals(other._decimationTimeLimit) &&
               _decimationFactor == other._decimationFactor &&
               EqualityComparer<double[]>.Default.Equals(LinearFilterWeights, other.LinearFilterWeights);
    }

    /// <summary>
    /// Produces text such as "CleanupConfiguration { RawDataExpiryIntervalSeconds = 259200, … }".
    /// PrintMembers always returns true, so the space before the closing brace is always added.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new();

        builder.Append(nameof(CleanupConfiguration));
        builder.Append(" { ");

        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>
    /// Appends each property as "Name = value", separated by ", ". It is protected and virtual, so
    /// a derived record can extend the list.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append(nameof(RawDataExpiryIntervalSeconds));
        builder.Append(" = ");
        builder.Append(RawDataExpiryIntervalSeconds);

        builder.Append(", ");

        builder.Append(nameof(LastKnownPositionsExpiryIntervalSeconds));
        builder.Append(" = ");
        builder.Append(LastKnownPositionsExpiryIntervalSeconds);

        builder.Append(", ");

        builder.Append(nameof(RawDataPointsToKeep));
        builder.Append(" = ");
        builder.Append(RawDataPointsToKeep);

        builder.Append(", ");

        builder.Append(nameof(CleanupFrequencySeconds));
        builder.Append(" = ");
        builder.Append(CleanupFrequencySeconds);

        builder.Append(", ");

        builder.Append(nameof(TrajectoryCompressAngle));
        builder.Append(" = ");
        builder.Append(TrajectoryCompressAngle);

        builder.Append(", ");

        builder.Append(nameof(DecimationLimit));
        builder.Append(" = ");
        builder.Append(DecimationLimit);

        builder.Append(", ");

        builder.Append(nameof(DecimationPointsToKeep));
        builder.Append(" = ");
        builder.Append(DecimationPointsToKeep);

        builder.Append(", ");

        builder.Append(nameof(DecimationTimeLimit));
        builder.Append(" = ");
        builder.Append(DecimationTimeLimit);

        builder.Append(", ");

        builder.Append(nameof(DecimationFactor));
        builder.Append(" = ");
        builder.Append(DecimationFactor);

        builder.Append(", ");

        builder.Append(nameof(MedianFilterWindowSize));
        builder.Append(" = ");
        builder.Append(MedianFilterWindowSize);

        builder.Append(", ");

        builder.Append(nameof(LinearFilterWeights));
        builder.Append(" = ");
        // This resolves to Append(object), which writes the array's ToString result, not its
        // elements.
        builder.Append(LinearFilterWeights);

        return true;
    }

    /// <summary>
    /// Hashes exactly the members Equals compares, with the array hashed by reference like in
    /// Equals, so equal instances get equal hash codes.
    /// </summary>
    public override int GetHashCode()
    {
        HashCode hash = new();

        hash.Add(EqualityContract);
        hash.Add(_rawDataExpiryIntervalSeconds);
        hash.Add(_lastKnownKnownPositionsExpiryIntervalSeconds);
        hash.Add(_rawDataPointsToKeep);
        hash.Add(_cleanupFrequencySeconds);
        hash.Add(_trajectoryCompressAngle);
        hash.Add(_decimationLimit);
        hash.Add(_decimationPointsToKeep);
        hash.Add(_medianFilterWindowSize);
        hash.Add(_decimationTimeLimit);
        hash.Add(_decimationFactor);
        hash.Add(LinearFilterWeights);

        return hash.ToHashCode();
    }
}
