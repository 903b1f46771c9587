/*
 * Settings for a maintenance run: a scheduled run time, whether that time is local, and a timeout
 * in seconds.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations
{
    public class MaintenanceConfiguration
    {
        public TimeSpan ScheduledRunTime { get; set; }
        public bool IsLocalScheduleTime { get; set; }
        public int TimeOutInSec { get; set; }
    }
}
