/*
 * Holds shared maintenance constants: deletion-policy bounds and default in days, a default
 * timeout in seconds, a default schedule time string and a configuration key prefix.
 */
namespace Dratavo.Mellerex.Share.Utils.Constants
{
    public class MaintenanceConstants
    {
        public const int LockStatus = -1;
        public const int MinDeletionPolicyInDays = 7;
        public const int MaxDeletionPolicyInDays = 365;
        public const int DefaultDeletionPolicyInDays = 7;
        public const int DefaultMaintenanceTimeoutInSec = 900;
        public const string DefaultScheduleTime = "00:00:00";
        public const string MaintenanceConfigPrefix = "MaintenanceConfig.";
    }
}
