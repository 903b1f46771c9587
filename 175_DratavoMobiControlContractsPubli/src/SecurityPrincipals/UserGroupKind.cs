/*
 * User group kinds by position: MobiControlGroup 0, LdapGroup 1, SsoGroup 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
    public enum UserGroupKind
    {
        MobiControlGroup,
        LdapGroup,
        SsoGroup,
    }
}
