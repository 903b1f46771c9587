/*
 * Provisioning profile expiry states: Unknown 0, NotExpired 1, Expired 2, Expiring 3.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.ProvisioningProfiles
{
    public enum ProvisioningProfileStatus
    {
        Unknown = 0,
        NotExpired,
        Expired,
        Expiring
    }
}
