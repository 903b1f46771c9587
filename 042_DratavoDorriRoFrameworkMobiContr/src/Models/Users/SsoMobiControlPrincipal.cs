/*
 * SSO principal adding connection ID, email, external ID, domain and hidden-user flag; the
 * constructor presets UserKind to SsoUser.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;

public class SsoMobiControlPrincipal : MobiControlPrincipal
{
    public string SsoConnectionId { get; set; }

    public string EmailAddress { get; set; }

    public string ExternalId { get; set; }

    public string DomainName { get; set; }

    public bool IsHiddenUser { get; set; }

    public SsoMobiControlPrincipal()
    {
        UserKind = UserKind.SsoUser;
    }
}
