/*
 * Enrolment outcome codes start at 3, so a default zero value matches no member.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public enum AndroidFirmwareUpgradeEnrolmentStatus
    {
        Processing = 3,
        Failure = 4,
        Success = 5
    }
}
