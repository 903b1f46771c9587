/*
 * Profile version states numbered 0 to 4, with Draft as zero.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    public enum ProfileVersionStatus
    {
        Draft = 0,
        Assigned = 1,
        Disabled = 2,
        Revoked = 3,
        Retired = 4
    }
}
