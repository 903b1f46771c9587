/*
 * Hosted background loop that runs a maintenance job once a day at a configured time of day.
 * ExecuteAsync reads the configuration once. It then alternates between waiting until the next
 * occurrence of the scheduled time and running maintenance, until the host's stopping token is
 * cancelled. A run that the maintenance service reports as successful is followed by a cleanup of
 * attachment files in the chat storage folder. If the configuration cannot be fetched, the loop
 * never starts. Errors during a run are logged, and the loop waits for the next day.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    internal class MaintenanceBackgroundService : BackgroundService
    {
        private readonly IMaintenanceService _maintenanceService;
        private readonly IMessageService _chatMessageService;
        private readonly IDirectoryAccessorService _directoryAccessorService;
        private readonly ILogger<MaintenanceBackgroundService> _logger;

        public MaintenanceBackgroundService(
            IMaintenanceService maintenanceService,
            IMessageService chatMessageService,
            IDirectoryAccessorService directoryAccessorService,
            ILogger<MaintenanceBackgroundService> logger)
        {
            _maintenanceService = maintenanceService;
            _chatMessageService = chatMessageService;
            _directoryAccessorService = directoryAccessorService;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Configuration is read only here, before the loop, so settings changed later are not
            // seen by this running service.
            var configuration = await GetConfiguration(stoppingToken);
            if (configuration != null)
            {
                // Cancellation is checked both before and after the wait. WaitForScheduledTime
                // also returns false when the delay is cancelled, so a stop request during the
                // wait exits without running maintenance.
                while(!stoppingToken.IsCancellationRequested && await WaitForScheduledTime(configuration, stoppingToken) && !stoppingToken.IsCancellationRequested)
                {
                    await RunMaintenance(configuration, stoppingToken);
                }
            }
            else
            {
                _logger.LogError("Unable to schedule maintenance as failed there was an error fetching configurations");
                return;
            }

            _logger.LogInformation("Exiting maintenance");
        }

        private async Task<bool> WaitForScheduledTime(MaintenanceConfiguration configuration, CancellationToken cancellationToken)
        {
            try
            {
                // The current time of day is local or UTC to match how ScheduledRunTime is meant.
                // Example: with local time 23:30 and a schedule of 02:00, the delay is 2 hours 30
                // minutes.
                var delay = ComputeNextRun(configuration.IsLocalScheduleTime ? DateTime.Now.TimeOfDay : DateTime.UtcNow.TimeOfDay, configuration.ScheduledRunTime);
                _logger.LogInformation("Delay {Delay} for maintenance", delay);
                // Task.Delay throws TaskCanceledException when the token is cancelled. That
                // exception is turned into false below.
                await Task.Delay(delay, cancellationToken);

                return true;
            }
            catch(TaskCanceledException)
            {
                return false;
            }
        }

        private async Task RunMaintenance(MaintenanceConfiguration configuration, CancellationToken cancellationToken)
        {
            try
            {
                if (await _maintenanceService.RunMaintenance(configuration, cancellationToken))
                {
                    // The storage folder access scope stays open until the end of this if block,
                    // so it covers the attachment cleanup.
                    using var _ = _directoryAccessorService.AccessStorageFolder(false);
                    var attachmentFolder = _directoryAccessorService.GetAttachmentServiceConfig().ChatStorageFolder;
                    // Environment variables written as %NAME% in the configured folder path are
                    // expanded before the path is used.
                    attachmentFolder = Environment.ExpandEnvironmentVariables(attachmentFolder);
                
                    await _chatMessageService.CleanupAttachmentFiles(attachmentFolder, cancellationToken);
                }
            }
            catch(Exception ex)
            {
                // Every exception, including cancellation during a run, is swallowed here. The
                // while condition then decides whether to stop or wait for the next day.
                _logger.LogError(ex, "Error on running maintenance");
            }
        }

        private async Task<MaintenanceConfiguration> GetConfiguration(CancellationToken cancellationToken)
        {
            try
            {
                return await _maintenanceService.GetConfigurations(cancellationToken);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to get configuration.");
                return null;
            }
        }

        /// <summary>
        /// Returns the time remaining until scheduledTime, always between zero and just under 24
        /// hours. Example: now 10:00 and scheduled 09:00 gives -1 hour, which becomes 23 hours.
        /// Equal times give zero, so the job runs immediately.
        /// </summary>
        private static TimeSpan ComputeNextRun(TimeSpan now, TimeSpan scheduledTime)
        {
            TimeSpan timeToGo = scheduledTime - now;

            if (timeToGo < TimeSpan.Zero)
            {
                // The time is in the past so add 24 hours
                timeToGo += TimeSpan.FromDays(1);
            }

            return timeToGo;
        }
    }
}
