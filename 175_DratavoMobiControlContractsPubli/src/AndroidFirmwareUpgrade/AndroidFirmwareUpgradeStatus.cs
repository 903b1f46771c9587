/*
 * Upgrade status codes sharing values 3 to 5 with the enrolment status, plus None and Scheduled.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public enum AndroidFirmwareUpgradeStatus
    {
        None = 0,
        Processing = 3,
        Failure = 4,
        Success = 5,
        Scheduled = 6
    }
}
