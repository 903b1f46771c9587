/*
 * LDAP-backed principal adding connection ID, domain, SID, email and a hidden-user flag.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;

public class LdapMobiControlPrincipal : MobiControlPrincipal
{
    public string LdapConnectionId { get; set; }

    public string DomainName { get; set; }

    public string Sid { get; set; }

    public string EmailAddress { get; set; }

    public bool IsHiddenUser { get; set; }

    /// <summary>
    /// Presets UserKind to LdapUser; the public setter still allows changing it later.
    /// </summary>
    public LdapMobiControlPrincipal()
    {
        UserKind = UserKind.LdapUser;
    }
}
