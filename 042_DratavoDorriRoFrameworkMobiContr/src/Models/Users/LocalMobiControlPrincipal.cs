/*
 * Local principal with an email; the constructor presets UserKind to MobiControlUser.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;

public class LocalMobiControlPrincipal : MobiControlPrincipal
{
    public string EmailAddress { get; set; }

    public LocalMobiControlPrincipal()
    {
        UserKind = UserKind.MobiControlUser;
    }
}
