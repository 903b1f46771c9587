/*
 * EULA states by position: Unknown 0, the default, Accepted 1, Declined 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
    public enum EulaStatus
    {
        Unknown,
        Accepted,
        Declined
    }
}
