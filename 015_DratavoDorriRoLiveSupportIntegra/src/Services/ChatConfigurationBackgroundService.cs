/*
 * Runs a hosted loop that asks the configuration service to refresh the device attachment setting,
 * logs the result, then waits fifteen minutes before repeating until the host's stopping token is
 * cancelled. A failed refresh is logged and does not stop the loop, while cancellation during
 * either the refresh or the wait ends it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    /// <summary>
    ///     Background service responsible for updating the device attachment configuration on a regular interval.
    /// </summary>
    internal class ChatConfigurationBackgroundService : BackgroundService
    {
        private readonly IConfigurationService _configurationService;
        private readonly ILogger<ChatConfigurationBackgroundService> _logger;
        /// <summary>
        /// The wait starts after each refresh finishes, so a refresh taking two minutes puts cycles
        /// about seventeen minutes apart.
        /// </summary>
        private const int BackgroundExecutionDelayInMinutes = 15;
        public ChatConfigurationBackgroundService(
            ILogger<ChatConfigurationBackgroundService> logger,
            IConfigurationService configurationService)
        {
            _logger = logger;
            _configurationService = configurationService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // This is checked once per cycle; cancellation that arrives mid-cycle is handled by
            // the TaskCanceledException handlers instead.
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    var mcSupportsAttachments = await _configurationService
                        .RefreshDeviceAttachmentsConfig(stoppingToken);

                    _logger.LogDebug(
                        "Device attachment configuration updated (on startup), MobiControl supports attachments? {Supports}",
                        !mcSupportsAttachments);
                }
                catch (TaskCanceledException)
                {
                    // A cancelled refresh ends the loop rather than being logged as an error, and
                    // C# requires this handler to come before the general Exception catch.
                    break;
                }
                catch (Exception exc)
                {
                    // Any other failure is only logged, so the loop still waits and retries on the
                    // next cycle.
                    _logger.LogError(exc,
                        "An error occurred while refreshing device attachments configuration");
                }

                try
                {
                    // Passing the stopping token lets shutdown interrupt the fifteen-minute wait
                    // instead of blocking until it ends.
                    await Task.Delay(TimeSpan.FromMinutes(BackgroundExecutionDelayInMinutes), stoppingToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }
    }
}
