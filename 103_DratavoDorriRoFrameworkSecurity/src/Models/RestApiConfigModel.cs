using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// A REST API's settings built in code rather than read from configuration.
    /// </summary>
    public class RestApiConfigModel : IRestApiConfig
    {
        public string Name { get; set; }

        public string BaseUri { get; set; }

        public int PortNumber { get; set; }

        public string CertificatePath { get; set; }

        public string CertificateSerialNumber { get; set; }

        public bool IsUntrustedCertificate { get; set; }

        public IEnumerable<IEndPointConfig> ApiEndPoints { get; set; }
    }
}
