/*
 * User kinds by position: MobiControlUser 0, the default, LdapUser 1, SsoUser 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
    public enum UserKind
    {
        MobiControlUser,
        LdapUser,
        SsoUser
    }
}
