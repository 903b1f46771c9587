using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// Where a REST API is reached: its base URI and port, its certificate settings and its named
    /// end points.
    /// </summary>
    public interface IRestApiConfig
    {
        string Name { get; }

        string BaseUri { get; }

        int PortNumber { get; set; }

        string CertificatePath { get; set; }

        string CertificateSerialNumber { get; }

        /// <summary>
        /// True when the server's certificate is accepted without validation.
        /// </summary>
        bool IsUntrustedCertificate { get; }

        IEnumerable<IEndPointConfig> ApiEndPoints { get; }
    }
}
