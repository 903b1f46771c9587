/*
 * Runs as a hosted background loop that repeatedly asks the importer to update access points with
 * an empty id list, cool-down enabled and no user, then waits the configured number of seconds
 * before the next round. A failure inside a round is logged as an error and the loop carries on;
 * cancellation of the stopping token ends the loop.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints
{
    internal sealed class AccessPointsUpdateService : BackgroundService
    {
        private readonly IAccessPointImporter _accessPointImporter;
        private readonly ILogger<AccessPointsUpdateService> _logger;
        private readonly IOptionsMonitor<AccessPointUpdateConfiguration> _config;

        public AccessPointsUpdateService(
            IAccessPointImporter accessPointImporter,
            IOptionsMonitor<AccessPointUpdateConfiguration> config,
            ILogger<AccessPointsUpdateService> logger)
        {
            _accessPointImporter = accessPointImporter;
            _config = config;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogDebug("Starting Access Points Update service");

            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogDebug("Access Points Update Round started");
                try
                {
                    try
                    {
                        // Cool-down is on, so locations imported in an earlier round stay skipped
                        // until their cache entries expire.
                        var accessPoints = await _accessPointImporter.UpdateChangedAccessPoints(
                            [],
                            true,
                            null,
                            stoppingToken);

                        // The check avoids building the sorted, joined id string when trace
                        // logging is off.
                        if (_logger.IsEnabled(LogLevel.Trace))
                        {
                            _logger.LogTrace(
                                "Access Points Update, ids updated: {Ids}",
                                string.Join(", ", accessPoints.Select(ap => ap.Id).OrderBy(id => id)));
                        }

                        _logger.LogDebug("Access Points Update Round completed: {Count} records affected in database", accessPoints.Count);
                    }
                    catch (TaskCanceledException)
                    {
                        // Rethrown so the outer handler ends the loop instead of logging the
                        // cancellation as a failure.
                        throw;
                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception, "Failure during Access Points Update service execution");
                    }

                    // The frequency is reread each round, so a change takes effect at the next
                    // wait. The wait starts after the round, so rounds are spaced by their own
                    // duration plus this delay.
                    await Task.Delay(TimeSpan.FromSeconds(_config.CurrentValue.AccessPointsUpdateFrequencyInSeconds),
                        stoppingToken);
                }
                catch (TaskCanceledException)
                {
                    _logger.LogDebug("Access Points Update service cancelled");
                    // Leaves the loop; the while condition alone would also stop it on the next
                    // check.
                    break;
                }
            }

            _logger.LogDebug("Stopping Access Points Update service");
        }
    }
}
