/*
 * Runs the periodic database cleanup for position data. Each cycle deletes expired raw managed
 * data, expired raw unmanaged data and expired last known positions, compresses managed and then
 * unmanaged data, and then waits one cycle interval. Configure turns a CleanupConfiguration into
 * working fields, replacing zero values with fallbacks. It runs once from the constructor and
 * again on every options change. ExecuteAsync reads those fields afresh at each step, so an update
 * applies from the next repository call that uses it.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Cleanup;

internal class CleanupService : BackgroundService
{
    /// <summary>
    /// Cycle interval in seconds used when CleanupFrequencySeconds is 0.
    /// </summary>
    internal const int DefaultFrequency = 300;
    /// <summary>
    /// Fallback used by GetTrajectoryCompressAngle for any angle outside 0 to 180.
    /// </summary>
    internal const int DefaultTrajectoryCompressAngle = 160;
    private readonly IRawPositionRepository _rawPositionRepository;
    private readonly ILastKnownPositionRepository _lastKnownPositionRepository;
    private readonly ILogger<CleanupService> _logger;
    /// <summary>
    /// These fields hold resolved values, with defaults already applied. They are rewritten by
    /// Configure whenever the options change.
    /// </summary>
    private int _rawInterval;
    private int _lastKnownPositionInterval;
    private int _pointsToKeep;
    private int _frequency;
    private int _trajectoryCompressAngle;
    private double _decimationLimit;
    private int _decimationPointsToKeep;
    private double _decimationTimeLimit;
    private int _decimationFactor;
    private int _medianFilterWindowSize;
    private double[] _linearFilterWeights = [];

    public CleanupService(IOptionsMonitor<CleanupConfiguration> config, IRawPositionRepository rawPositionRepository, ILastKnownPositionRepository lastKnownPositionRepository, ILogger<CleanupService> logger)
    {
        _rawPositionRepository = rawPositionRepository;
        _lastKnownPositionRepository = lastKnownPositionRepository;
        _logger = logger;

        // Configure is applied once before subscribing, so the fields are filled even if no change
        // is ever reported.
        Configure(config.CurrentValue);
        config.OnChange(Configure);

        // The labels test the raw configured values for 0, while the logged numbers are the
        // resolved fields.
        var defaultInterval = config.CurrentValue.RawDataExpiryIntervalSeconds == 0;
        var defaultFrequency = config.CurrentValue.CleanupFrequencySeconds == 0;
        _logger.LogDebug(
            "Cleanup service initialized with {SayDefaultInterval} {Interval} and {SayDefaultFrequency} {Frequency}",
            defaultInterval ? "default interval" : "interval", _rawInterval,
            defaultFrequency ? "default frequency" : "frequency", _frequency);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogDebug("Starting Cleanup Service");
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                _logger.LogDebug("Next round of Cleanup Service");
                // Both raw deletions use the same expiry interval and points-to-keep count.
                // Expired data goes before the compression steps run, so compression sees only
                // data that outlived expiry.
                await _rawPositionRepository.DeleteExpiredRawManagedData(_rawInterval, _pointsToKeep, stoppingToken);
                _logger.LogDebug("Expired Raw Managed Data deleted");
                await _rawPositionRepository.DeleteExpiredRawUnmanagedData(_rawInterval, _pointsToKeep, stoppingToken);
                _logger.LogDebug("Expired Raw Unmanaged Data deleted");
                await _lastKnownPositionRepository.DeleteExpiredData(_lastKnownPositionInterval, stoppingToken);
                _logger.LogDebug("Expired Last Known Position Data deleted");
                await _rawPositionRepository.CompressManagedData(_decimationLimit, _decimationPointsToKeep, _decimationTimeLimit, _decimationFactor, _medianFilterWindowSize, _linearFilterWeights, stoppingToken);
                _logger.LogDebug("Managed Data compressed");
                // Unmanaged compression also receives the resolved cycle frequency in seconds.
                await _rawPositionRepository.CompressUnmanagedData(_frequency, _trajectoryCompressAngle, stoppingToken);
                _logger.LogDebug("Unmanaged Data compressed");
                // The wait starts after the work finishes, so cycles are spaced from the end of
                // one to the start of the next. Cancelling during the wait throws
                // TaskCanceledException, which ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(_frequency), stoppingToken);
            }
            catch (TaskCanceledException)
            {
                _logger.LogDebug("Cleanup Service cancelled");
                break;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and after one interval the next iteration starts
                // again from the first deletion.
                _logger.LogError(ex, "Failure during the execution of Cleanup Service");
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(_frequency), stoppingToken);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation during the back-off wait also stops the loop.
                    break;
                }
            }
        }

        _logger.LogDebug("Stopping Cleanup Service");
    }

    /// <summary>
    /// Resolves the angle as follows: 0 and 180 both give 180, 90 stays 90, and 200 or -5 give
    /// DefaultTrajectoryCompressAngle (160).
    /// </summary>
    private static int GetTrajectoryCompressAngle(int trajectoryAngle)
    {
        return trajectoryAngle is >= CleanupConfiguration.TrajectoryCompressAngleMinValue and <= CleanupConfiguration.TrajectoryCompressAngleMaxValue
            ? (trajectoryAngle is 0 or CleanupConfiguration.TrajectoryCompressAngleMaxValue ? CleanupConfiguration.TrajectoryCompressAngleMaxValue : trajectoryAngle)
            : DefaultTrajectoryCompressAngle;
    }

    /// <summary>
    /// A zero frequency becomes DefaultFrequency. A zero raw expiry becomes the maximum Live View
    /// window in whole seconds, truncated by the int cast.
    /// </summary>
    private void Configure(CleanupConfiguration config)
    {
        var defaultInterval = config.RawDataExpiryIntervalSeconds == 0;
        var defaultLastKnownPositionInterval = config.LastKnownPositionsExpiryIntervalSeconds == 0;
        var defaultFrequency = config.CleanupFrequencySeconds == 0;
        _frequency = defaultFrequency ? DefaultFrequency : config.CleanupFrequencySeconds;
        _rawInterval = defaultInterval ? (int)LiveViewWindowSize.Maximum.TotalSeconds : config.RawDataExpiryIntervalSeconds;
        _pointsToKeep = config.RawDataPointsToKeep;
        _trajectoryCompressAngle = GetTrajectoryCompressAngle(config.TrajectoryCompressAngle);
        // A zero last-known-position expiry copies _rawInterval, so this line must come after
        // _rawInterval is set.
        _lastKnownPositionInterval = defaultLastKnownPositionInterval ? _rawInterval : config.LastKnownPositionsExpiryIntervalSeconds;
        _decimationLimit = config.DecimationLimit;
        _decimationPointsToKeep = config.DecimationPointsToKeep;
        _medianFilterWindowSize = config.MedianFilterWindowSize;
        // A null weights array becomes empty, so the compression call never receives null.
        _linearFilterWeights = config.LinearFilterWeights ?? [];
        _decimationTimeLimit = config.DecimationTimeLimit;
        _decimationFactor = config.DecimationFactor;
        _logger.LogDebug(
            "Cleanup service updated with {SayDefaultInterval} {Interval} and {SayDefaultFrequency} {Frequency}",
            defaultInterval ? "default interval" : "interval", _rawInterval,
            defaultFrequency ? "default frequency" : "frequency", _frequency);
    }
}
