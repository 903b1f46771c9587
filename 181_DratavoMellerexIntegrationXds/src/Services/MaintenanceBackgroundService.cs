/*
 * Runs maintenance once a day at a configured time of day for as long as the host runs.
 * ExecuteAsync loads the schedule once through GetMaintenanceConfiguration, then loops. Each pass
 * computes the wait until the next ScheduledRunTime with CalculateInitialDelay, sleeps, and calls
 * the maintenance service. A failed run is logged and the loop goes on, while cancelling the
 * stopping token ends it.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Integration.Xds.Configurations;
using Dratavo.Mellerex.Integration.Xds.Interfaces;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    internal class MaintenanceBackgroundService : BackgroundService
    {
        private readonly IMaintenanceService _maintenanceService;
        private readonly ILogger<MaintenanceBackgroundService> _logger;

        public MaintenanceBackgroundService(IMaintenanceService maintenanceService, ILogger<MaintenanceBackgroundService> logger)
        {
            _maintenanceService = maintenanceService;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The configuration is read only here, so schedule changes need a restart. A failed
            // read leaves the service idle for the host's lifetime without retrying.
            var configuration = await GetMaintenanceConfiguration(stoppingToken);
            if(configuration == null)
            {
                _logger.LogError("Unable to schedule maintenance as failed there was an error fetching configurations");
                return;
            }

            try
            {
                do
                {
                    // The wait is recomputed on every pass from the current local or UTC clock, as
                    // configured. For example, a run that ends ten minutes after a 02:00 schedule
                    // gives a next wait of about 23h50m.
                    var delay = CalculateInitialDelay(configuration.IsLocalScheduleTime ? DateTime.Now.TimeOfDay : DateTime.UtcNow.TimeOfDay, configuration.ScheduledRunTime);
                    _logger.LogInformation("Delay {Delay} for maintenance", delay);

                    // Cancellation makes this throw TaskCanceledException, which the outer catch
                    // treats as a normal shutdown.
                    await Task.Delay(delay, stoppingToken);
                    
                    if (stoppingToken.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        // The filter swallows every failure except a cancellation raised while the
                        // host is stopping, which escapes to the outer handlers.
                        await _maintenanceService.RunMaintenance(configuration, stoppingToken);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException || !stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError(ex, "Error on running maintenance");
                    }
                }
                while(!stoppingToken.IsCancellationRequested);
            }
            catch (TaskCanceledException)
            {
                /* Service shutdown */
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error on running maintenance");
            }

            _logger.LogInformation("Exiting maintenance");
        }

        private async Task<MaintenanceConfiguration?> GetMaintenanceConfiguration(CancellationToken cancellationToken)
        {
            try
            {
                return await _maintenanceService.GetConfigurations(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get configuration.");
                return null;
            }
        }

        /// <summary>
        /// Returns the time until the next occurrence of expected. With now at 23:00 and expected
        /// at 02:00 the difference is -21h, and adding one day gives 3h. Equal times give zero, so
        /// the run starts at once.
        /// </summary>
        private static TimeSpan CalculateInitialDelay(TimeSpan now, TimeSpan expected)
        {
            var initialDelay = expected - now;
            if (initialDelay < TimeSpan.Zero)
            {
                initialDelay += TimeSpan.FromDays(1);
            }

            return initialDelay;
        }
    }
}
