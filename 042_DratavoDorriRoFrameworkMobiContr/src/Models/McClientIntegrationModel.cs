/*
 * Model grouping an integer API client id, certificate and key data strings, and a version string.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public class McClientIntegrationModel
    {
        public int McApiClientId { set; get; }

        public string RCCertificateData { set; get; }

        public string RCKeyData { set; get; }

        public string McVersion { set; get; }
    }
}
