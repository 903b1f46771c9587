/*
 * Builds the maintenance schedule from stored settings and performs one maintenance run per call.
 * GetConfigurations searches settings by the MaintenanceConfig. name and parses three values,
 * falling back to defaults. RunMaintenance passes the timeout to the data provider and logs the
 * status it returns. The background scheduler reads the configuration once, then calls
 * RunMaintenance once per day.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Integration.Xds.Configurations;
using Dratavo.Mellerex.Integration.Xds.Interfaces;
using Dratavo.Mellerex.Share.Settings;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    public class MaintenanceService : IMaintenanceService
    {
        private readonly IMaintenanceDataProvider _maintenanceDataProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly ILogger<MaintenanceService> _logger;

        /// <summary>
        /// A status of -1 is logged with the lock flag true; any other non-positive status logs it
        /// false.
        /// </summary>
        private const int SkipScheduleLockStatusCode = -1;

        public MaintenanceService(IMaintenanceDataProvider maintenanceDataProvider, 
            ISettingsDataProvider settingsDataProvider, ILogger<MaintenanceService> logger)
        {
            _maintenanceDataProvider = maintenanceDataProvider;
            _settingsDataProvider = settingsDataProvider;
            _logger = logger;
        }

        public async Task<MaintenanceConfiguration> GetConfigurations(CancellationToken cancellationToken)
        {
            // Values are then looked up by full key name, so each key includes the prefix, as in
            // MaintenanceConfig.TimeOutInSec.
            var settings = await _settingsDataProvider.SearchByName("MaintenanceConfig.", cancellationToken);
            
            // A missing or unparseable value falls back to its default: midnight, local time, and
            // 900 seconds. For example, a timeout stored as "15m" fails int.TryParse and becomes
            // 900.
            var scheduledRunTime = 
                settings.TryGetValue("MaintenanceConfig.ScheduledRunTime", out var runTime) && 
                TimeSpan.TryParse(runTime, out var time)
                ? time : TimeSpan.Parse("00:00:00");

            var isLocalScheduleTime =
                settings.TryGetValue("MaintenanceConfig.IsLocalScheduleTime", out var schedule) && 
                bool.TryParse(schedule, out var local)
                ? local : true;

            var timeOutInSec = 
                settings.TryGetValue("MaintenanceConfig.TimeOutInSec", out var maxScheduleTimeStr) && 
                int.TryParse(maxScheduleTimeStr, out var maxScheduleTime)
                ? maxScheduleTime : 900;

            return new MaintenanceConfiguration{ ScheduledRunTime = scheduledRunTime, IsLocalScheduleTime = isLocalScheduleTime, TimeOutInSec = timeOutInSec };
        }

        public async Task RunMaintenance(MaintenanceConfiguration configuration, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Maintenance starting at {TimeOfDay}", configuration.IsLocalScheduleTime ? DateTime.Now : DateTime.UtcNow);
                // The timeout is passed in seconds. Only a returned status above zero is logged as
                // success.
                var status = await _maintenanceDataProvider.RunMaintenance(configuration.TimeOutInSec, cancellationToken);
                
                var timeOfDay = configuration.IsLocalScheduleTime ? DateTime.Now : DateTime.UtcNow;
                if(status > 0)
                {
                    _logger.LogInformation("Maintenance finished successfully with status {Status} at {TimeOfDay}", status, timeOfDay);
                }
                else
                {
                    _logger.LogWarning("Maintenance finished un-successfully with status {Status}. Is lock picked? {IsLocked} at {TimeOfDay}", status, status == SkipScheduleLockStatusCode, timeOfDay);
                }
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation, is caught and logged here. The caller's
                // own error handling therefore never sees a failed run, and its loop continues or
                // exits on the token.
                _logger.LogError(ex, "Error running maintenance");
            }
        }
    }
}
