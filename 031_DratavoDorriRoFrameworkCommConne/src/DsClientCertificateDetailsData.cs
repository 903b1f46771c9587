/*
 * Holds one client certificate record: thumbprint, certificate and key data, expiry and
 * last-update times, and the auto-update switch that the certificate providers read and write.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    [ExcludeFromCodeCoverage]
    public class DsClientCertificateDetailsData
    {
        public string Thumbprint { get; set; }
        public string CertData { get; set; }
        public string KeyData { get; set; }

        public DateTime Expires { get; set; }
        public DateTime Updated { get; set; }
        
        public bool AutoUpdate { get; set; }
    }
}
