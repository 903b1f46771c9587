namespace Dratavo.Mellerex.Integration.Xds.Configurations
{
    using System;

    /// <summary>
    /// The scheduled maintenance configuration.
    /// </summary>
    public class MaintenanceConfiguration
    {
        /// <summary>
        /// Gets or Sets Time in which Scheduled Maintenance will run
        /// </summary>
        public TimeSpan ScheduledRunTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets IsLocalScheduleTime
        /// </summary>
        public bool IsLocalScheduleTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets TimeOutInSec
        /// </summary>
        public int TimeOutInSec
        {
            get;
            set;
        }
    }
}
