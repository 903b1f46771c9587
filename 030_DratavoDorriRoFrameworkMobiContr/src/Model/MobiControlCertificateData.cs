namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// MobiControl Certificate Data.
    /// </summary>
    public class MobiControlCertificateData
    {
        /// <summary>
        /// Gets or sets the cert data.
        /// </summary>
        public string CertData { get; set; }

        /// <summary>
        /// Gets or sets the key data.
        /// </summary>
        public string KeyData { get; set; }
    }
}
