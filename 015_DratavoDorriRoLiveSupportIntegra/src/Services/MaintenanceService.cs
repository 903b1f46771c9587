/*
 * Reads the maintenance schedule from the settings store and runs the maintenance routine through
 * the data provider. GetConfigurations fetches settings with the "MaintenanceConfig." prefix. It
 * falls back to midnight, local time and a 900-second timeout for any value that is missing or
 * unparsable. RunMaintenance passes the timeout to the data provider and reads the integer status
 * it returns. It logs the outcome and reports success only for a positive status. Exceptions are
 * logged and turned into false, so callers never see them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    public class MaintenanceService : IMaintenanceService
    {
        /// <summary>
        /// Status that the warning log flags through its IsLocked field. Any other non-positive
        /// status counts as failure without that flag.
        /// </summary>
        private const int MaintenanceLockFailedStatus = -1;

        private readonly IMaintenanceDataProvider _maintenanceDataProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly ILogger<MaintenanceService> _logger;

        public MaintenanceService(
            IMaintenanceDataProvider maintenanceDataProvider,
            ISettingsDataProvider settingsDataProvider,
            ILogger<MaintenanceService> logger)
        {
            _maintenanceDataProvider = maintenanceDataProvider;
            _settingsDataProvider = settingsDataProvider;
            _logger = logger;
        }

        public async Task<MaintenanceConfiguration> GetConfigurations(CancellationToken cancellationToken)
        {
            // A single prefix search loads all maintenance settings. The lookups below use the
            // full setting names.
            var settings = await _settingsDataProvider.SearchByName("MaintenanceConfig.", cancellationToken);

            // TimeSpan.TryParse reads "02:30" as 2 hours 30 minutes, but reads a bare number such
            // as "2" as 2 days. Unparsable text such as "abc" falls back to midnight.
            var scheduledRunTime = settings.TryGetValue("MaintenanceConfig.ScheduledRunTime", out var timeString) && TimeSpan.TryParse(timeString, out var parsedTime) 
                ? parsedTime 
                : TimeSpan.Parse("00:00:00");

            // Missing or non-boolean text defaults to true, meaning the schedule is read against
            // local time rather than UTC.
            var isLocalScheduleTime = settings.TryGetValue("MaintenanceConfig.IsLocalScheduleTime", out var localScheduleTimeString) && bool.TryParse(localScheduleTimeString, out var localScheduleTime)
                ? localScheduleTime
                : true;
            
            // The default of 900 seconds is 15 minutes. The value is handed unchanged to the data
            // provider.
            var timeoutInSec = settings.TryGetValue("MaintenanceConfig.TimeOutInSec", out var timeoutInSecString) && int.TryParse(timeoutInSecString, out var timeoutInSecTime)
                ? timeoutInSecTime
                : 900;

            return new MaintenanceConfiguration
            {
                ScheduledRunTime = scheduledRunTime,
                IsLocalScheduleTime = isLocalScheduleTime,
                TimeOutInSec = timeoutInSec,
            };
        }

        public async Task<bool> RunMaintenance(MaintenanceConfiguration configuration, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Maintenance starting at {TimeOfDay}",configuration.IsLocalScheduleTime ? DateTime.Now : DateTime.UtcNow);
                // The status integer is the only result. Positive means success, and zero or
                // negative means failure.
                var lockStatus = await _maintenanceDataProvider.RunMaintenance(configuration.TimeOutInSec, cancellationToken);
                // The timestamp is taken after the provider returns, so the logs show when
                // maintenance finished.
                var now = configuration.IsLocalScheduleTime ? DateTime.Now : DateTime.UtcNow;
                
                if(lockStatus > 0) 
                {
                    _logger.LogInformation("Maintenance finished successfully with status {Status} at {TimeOfDay}", lockStatus, now);
                }
                else
                {
                    _logger.LogWarning("Maintenance finished un-successfully with status {Status}. Is lock picked? {IsLocked} at {TimeOfDay}", lockStatus, lockStatus == MaintenanceLockFailedStatus, now);
                }

                // A false result here makes MaintenanceBackgroundService skip attachment cleanup
                // for this run.
                return lockStatus > 0;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error running maintenance");
                return false;
            }
        }
    }
}
