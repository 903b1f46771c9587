/*
 * The members are lowercase, so ToString yields password and oauth.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration
{
    public enum IceCredentialType
    {
        password,
        oauth
    }
}
