/*
 * Result of SignCertificate, holding the returned certificate data as a string.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Certificates
{
    public class CertificateSignResponse
    {
        public string CertData { get; set; }
    }
}
