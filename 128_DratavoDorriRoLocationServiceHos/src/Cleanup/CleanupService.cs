/*
 * Runs one cleanup round against the raw-position and last-known-position repositories. The
 * settings are copied out of CleanupConfiguration into private fields. The constructor copies the
 * current options and registers Configure with OnChange, so each options change overwrites the
 * same fields CleanAsync reads. Each round awaits five repository calls in a fixed order: two raw
 * deletions, the last-known deletion, then managed and unmanaged compression, logging after each.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Cleanup;

public class CleanupService : ICleanupService
{
    /// <summary>
    /// Used instead when CleanupFrequencySeconds is 0, which Configure treats as unset.
    /// </summary>
    private const int DefaultFrequency = 300;
    /// <summary>
    /// Returned by GetTrajectoryCompressAngle for angles below 0 or above 180.
    /// </summary>
    internal const int DefaultTrajectoryCompressAngle = 160;

    private readonly IRawPositionRepository _rawPositionRepository;
    private readonly ILastKnownPositionRepository _lastKnownPositionRepository;
    private readonly ILogger<CleanupService> _logger;

    private int _lastKnownPositionInterval;
    private int _pointsToKeep;
    private int _trajectoryCompressAngle;
    private double _decimationLimit;
    private int _decimationPointsToKeep;
    private double _decimationTimeLimit;
    private int _decimationFactor;
    private int _medianFilterWindowSize;
    private int _rawInterval;
    private int _frequency;
    private double[] _linearFilterWeights = [];

    public CleanupService(IOptionsMonitor<CleanupConfiguration> config,
        IRawPositionRepository rawPositionRepository,
        ILastKnownPositionRepository lastKnownPositionRepository,
        ILogger<CleanupService> logger)
    {
        ArgumentNullException.ThrowIfNull(config);
        _rawPositionRepository = rawPositionRepository;
        _lastKnownPositionRepository = lastKnownPositionRepository;
        _logger = logger;
        // Running Configure here fills the fields before the first CleanAsync; OnChange then
        // reruns it with each new options value.
        Configure(config.CurrentValue);

        config.OnChange(Configure);
    }

    private void Configure(CleanupConfiguration config)
    {
        // A value of 0 counts as not configured. For example, when both expiry settings are 0,
        // _rawInterval becomes the whole seconds of LiveViewWindowSize.Maximum, and the last-known
        // interval copies that same value.
        bool usesDefaultRawDataExpiryIntervalSeconds = config.RawDataExpiryIntervalSeconds == default;
        bool usesDefaultLastKnownPositionsExpiryIntervalSeconds = config.LastKnownPositionsExpiryIntervalSeconds == default;
        bool usesDefaultCleanupFrequencySeconds = config.CleanupFrequencySeconds == default;

        _frequency = usesDefaultCleanupFrequencySeconds
            ? DefaultFrequency
            : config.CleanupFrequencySeconds;
        _rawInterval = usesDefaultRawDataExpiryIntervalSeconds
            ? (int)LiveViewWindowSize.Maximum.TotalSeconds
            : config.RawDataExpiryIntervalSeconds;
        _pointsToKeep = config.RawDataPointsToKeep;
        _trajectoryCompressAngle = GetTrajectoryCompressAngle(config.TrajectoryCompressAngle);
        _lastKnownPositionInterval = usesDefaultLastKnownPositionsExpiryIntervalSeconds
            ? _rawInterval
            : config.LastKnownPositionsExpiryIntervalSeconds;
        _decimationLimit = config.DecimationLimit;
        _decimationPointsToKeep = config.DecimationPointsToKeep;
        _medianFilterWindowSize = config.MedianFilterWindowSize;
        // A null array becomes empty, so CompressManagedData always receives an array.
        _linearFilterWeights = config.LinearFilterWeights ?? [];
        _decimationTimeLimit = config.DecimationTimeLimit;
        _decimationFactor = config.DecimationFactor;
    }

    public async Task CleanAsync(CancellationToken stoppingToken)
    {
        _logger.LogDebug("Next round of Cleanup Service");

        // Managed and unmanaged raw data are deleted with the same expiry seconds and
        // points-to-keep count.
        await _rawPositionRepository.DeleteExpiredRawManagedData(_rawInterval, _pointsToKeep, stoppingToken);
        _logger.LogDebug("Expired Raw Managed Data deleted");

        await _rawPositionRepository.DeleteExpiredRawUnmanagedData(_rawInterval, _pointsToKeep, stoppingToken);
        _logger.LogDebug("Expired Raw Unmanaged Data deleted");

        await _lastKnownPositionRepository.DeleteExpiredData(_lastKnownPositionInterval, stoppingToken);
        _logger.LogDebug("Expired Last Known Position Data deleted");

        // Compression follows the deletions; managed data uses the decimation and filter settings,
        // while unmanaged data uses the frequency and trajectory angle.
        await _rawPositionRepository.CompressManagedData(
            _decimationLimit,
            _decimationPointsToKeep,
            _decimationTimeLimit,
            _decimationFactor,
            _medianFilterWindowSize,
            _linearFilterWeights,
            stoppingToken);
        _logger.LogDebug("Managed Data compressed");

        await _rawPositionRepository.CompressUnmanagedData(_frequency, _trajectoryCompressAngle, stoppingToken);
        _logger.LogDebug("Unmanaged Data compressed");
    }


    /// <summary>
    /// For example, 0 and 180 both give 180, -5 and 200 give 160, and 90 stays 90.
    /// </summary>
    private static int GetTrajectoryCompressAngle(int trajectoryAngle)
    {
        return trajectoryAngle switch
        {
            0 or 180 => 180,
            < 0 or > 180 => DefaultTrajectoryCompressAngle,
            _ => trajectoryAngle,
        };
    }
}
