namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Certificates
{
    /// <summary>
    /// Input to SignCertificate. CertType should match the EKU carried in CertData, and an unset
    /// CertType is sent as None.
    /// </summary>
    public class CertificateSignRequest
    {
        /// <summary>
        /// Only x509 certificate templates are currently supported. Certificates are base64 decoded from string and the certificate
        /// is expected to have a EKU extension pertaining to type of certificate being issued (Client, Server or Any)
        /// </summary>
        public string CertData { get; set; }

        /// <summary>
        /// Certificate Type of the template support by the CA
        /// </summary>
        public CertificateType CertType { get; set; }
    }
}
