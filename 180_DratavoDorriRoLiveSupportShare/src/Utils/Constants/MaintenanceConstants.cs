/*
 * Bounds and defaults for maintenance: deletion policy between 7 and 365 days defaulting to 7, a
 * 900 second timeout, and a config key prefix.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants;

public class MaintenanceConstants
{
    public const int LockStatus = -1;
    public const int MinDeletionPolicyInDays = 7;
    public const int MaxDeletionPolicyInDays = 365;
    public const int DefaultDeletionPolicyInDays = 7;
    public const int DefaultMaintenanceTimeoutInSec = 900;

    public const string
        DefaultScheduleTime = "00:00:00";

    public const string MaintenanceConfigPrefix = "MaintenanceConfig.";
}
