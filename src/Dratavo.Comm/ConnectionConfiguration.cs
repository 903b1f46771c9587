using System.Security.Cryptography.X509Certificates;
using Dratavo.Comm.Protocol;

namespace Dratavo.Comm
{
    /// <summary>
    /// Settings shared by every link of an environment.
    /// </summary>
    public class ConnectionConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether links run over TLS; a listener without a
        /// <see cref="LocalCertificate"/> accepts plain links.
        /// </summary>
        public bool Ssl { get; set; }

        /// <summary>
        /// Gets or sets the certificate a listener shows, and a dialer shows when no client
        /// certificate is given to the connect call.
        /// </summary>
        public X509Certificate LocalCertificate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a listener asks the peer for a certificate; a
        /// peer without one is still accepted and its links report the missing certificate.
        /// </summary>
        public bool RequireClientCertificate { get; set; }

        public bool CheckCertificateRevocation { get; set; }

        /// <summary>
        /// Gets or sets the handler of the frames of every link.
        /// </summary>
        public IProtocolHandler Protocol { get; set; } = new MessageProtocolHandler();

        public NetworkStats NetworkStats { get; } = new NetworkStats();
    }
}
