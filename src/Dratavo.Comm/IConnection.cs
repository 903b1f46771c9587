using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm
{
    /// <summary>
    /// A data link: one open byte channel to a peer that carries whole frames.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Gets or sets the name shown for the link in logs; it defaults to the remote end point.
        /// </summary>
        string Name { get; set; }

        EndPoint RemoteEndPoint { get; }

        EndPoint LocalEndPoint { get; }

        string RemoteEndPointAsString { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Gets a value indicating whether the link runs over TLS.
        /// </summary>
        bool IsEncrypted { get; }

        /// <summary>
        /// Gets the outcome of the peer certificate check; a plain link reports NotEncrypted.
        /// </summary>
        SSLError SslError { get; }

        X509Certificate RemoteCertificate { get; }

        ConnectionType ConnectionType { get; }

        /// <summary>
        /// Sends one whole frame.
        /// </summary>
        void Send(ReadOnlySpan<byte> frame);

        /// <summary>
        /// Closes the link; closing an already closed link does nothing.
        /// </summary>
        void Disconnect();
    }
}
