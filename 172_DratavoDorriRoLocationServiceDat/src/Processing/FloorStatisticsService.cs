/*
 * Runs as a hosted background loop that, on each timer tick, takes the provider's current floor
 * statistics and saves them through the repository. Settings come from an options monitor whose
 * change callback swaps the stored snapshot, and the timer period is brought in line with the
 * latest update interval after each save.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Database.Access.Statistics;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing.Telemetry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

internal sealed class FloorStatisticsService : BackgroundService
{
    private readonly IFloorStatisticsProvider _provider;
    private readonly IFloorStatisticsRepository _repository;
    private readonly ILogger<FloorStatisticsService> _logger;
    private readonly IFloorStatisticsMeterItem _floorStatisticsMeterItem;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Replaced by the OnChange callback, so Interval reads the most recently reported
    /// configuration.
    /// </summary>
    private FloorStatisticsSettings _settings;

    public FloorStatisticsService(IFloorStatisticsProvider provider, IFloorStatisticsRepository repository, IOptionsMonitor<FloorStatisticsSettings> settings,
        ILogger<FloorStatisticsService> logger,
        IFloorStatisticsMeterItem floorStatisticsMeterItem,
        TimeProvider? timeProvider = null)
    {
        _provider = provider;
        _repository = repository;
        _logger = logger;
        _floorStatisticsMeterItem = floorStatisticsMeterItem;
        // A supplied TimeProvider drives the PeriodicTimer; otherwise the system clock does.
        _timeProvider = timeProvider ?? TimeProvider.System;
        _settings = settings.CurrentValue;
        settings.OnChange(x => _settings = x);
    }

    public TimeSpan Interval => TimeSpan.FromSeconds(_settings.FloorStatisticsUpdateIntervalSeconds);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _floorStatisticsMeterItem.Update();
        // The first save happens only after one full interval, because the timer's first tick
        // comes one period after it is created.
        using var timer = new PeriodicTimer(Interval, _timeProvider);
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            _logger.LogTrace("Floor Statistics collecting started");

            // Errors are logged and swallowed so one failed save does not end the loop; stopping
            // happens through the token passed to the wait.
            try
            {
                await _repository.SaveAll(_provider.GetStatistics(), stoppingToken);

                _logger.LogTrace("Floor Statistics has been collected");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while executing Floor Statistics Service.");
            }

            // A changed setting takes effect from the next wait; e.g. changing 300 to 60 seconds
            // makes the wait after this save 60 seconds.
            if (timer.Period != Interval)
            {
                timer.Period = Interval;
            }
        }
    }
}
