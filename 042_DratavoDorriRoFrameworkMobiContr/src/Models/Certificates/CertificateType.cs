/*
 * Kinds of certificate to sign; None is 0 and the default.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Certificates
{
    public enum CertificateType
    {
        None = 0,
        Client = 1,
        Server = 2,
        McClient = 3
    }
}
