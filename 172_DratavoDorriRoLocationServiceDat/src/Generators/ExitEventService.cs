/*
 * Runs the exit-event generator on a timer as a hosted background service. The constructor copies
 * the current ExitEventGeneratorConfig into fields and copies it again on every change
 * notification, so each loop iteration reads the latest interval and timeout. If the generator is
 * disabled when ExecuteAsync starts, the service returns at once, and a later change does not
 * restart it. Each iteration waits one interval before running, so with the 120-second default the
 * first run comes two minutes after start-up.
 */
using System.Diagnostics;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

public class ExitEventService : BackgroundService
{
    private readonly ILogger<ExitEventService> _logger;
    private readonly IExitEventGenerator _exitEventGenerator;
    private TimeSpan _generatorTimerIntervalSeconds;
    private bool _isGeneratorEnabled;
    private int _positionInvalidationTimeoutSeconds;

    public ExitEventService(
        IOptionsMonitor<ExitEventGeneratorConfig> config,
        IExitEventGenerator exitEventGenerator,
        ILogger<ExitEventService> logger)
    {
        ArgumentNullException.ThrowIfNull(config);

        _logger = logger;
        _exitEventGenerator = exitEventGenerator;

        Configure(config.CurrentValue);
        // Configure runs on the change callback while the loop may be reading these fields, so one
        // iteration can see a mix of old and new values.
        config.OnChange(Configure);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await StartExitEventGenerator(stoppingToken).ConfigureAwait(false);
    }

    private void Configure(ExitEventGeneratorConfig config)
    {
        _isGeneratorEnabled = config.IsGeneratorEnabled;
        _generatorTimerIntervalSeconds = TimeSpan.FromSeconds(config.GeneratorTimerIntervalSeconds);
        _positionInvalidationTimeoutSeconds = config.PositionInvalidationTimeoutSeconds;
    }

    private async Task StartExitEventGenerator(CancellationToken cancellationToken)
    {
        if (!_isGeneratorEnabled)
        {
            _logger.LogTrace("The ExitEventGenerator is not enabled");
            return;
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            // The delay sits outside the try, so cancellation during the wait throws
            // TaskCanceledException and ends ExecuteAsync through that exception.
            await Task.Delay(_generatorTimerIntervalSeconds, cancellationToken);

            var stopwatch = Stopwatch.StartNew();

            try
            {
                _logger.LogTrace("The ExitEventGenerator run starting");

                await _exitEventGenerator.GenerateAllExitEvents(_positionInvalidationTimeoutSeconds, cancellationToken);

                stopwatch.Stop();
                _logger.LogTrace(
                    "The ExitEventGenerator executed in {TimeElapsed}ms",
                    stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                // A failed run, including cancellation inside GenerateAllExitEvents, is logged as
                // an error. The while condition then stops the loop on cancellation or moves on to
                // the next interval.
                stopwatch.Stop();

                _logger.LogError(
                    ex,
                    "The ExitEventGenerator run failed after {TimeElapsed}ms",
                    stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
