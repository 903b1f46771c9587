using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Comm.Protocol;

namespace Dratavo.Comm
{
    /// <summary>
    /// Opens links with the settings of <see cref="Configuration"/> and keeps them until they close
    /// or the environment stops.
    /// </summary>
    public class CommEnvironment : IDisposable
    {
        private readonly ConcurrentDictionary<DataLink, byte> _links = new ConcurrentDictionary<DataLink, byte>();

        /// <summary>
        /// Gets or sets a value indicating whether a sender spins briefly for a busy link before
        /// it blocks.
        /// </summary>
        public static bool UseSpinWait { get; set; }

        public ConnectionConfiguration Configuration { get; } = new ConnectionConfiguration();

        /// <summary>
        /// Opens a link to the given host; with <see cref="ConnectionConfiguration.Ssl"/> set the link
        /// runs over TLS and shows the client certificate, or the local one when none is given.
        /// </summary>
        /// <param name="host">Host name or address.</param>
        /// <param name="port">Port number.</param>
        /// <param name="clientCertificate">Certificate shown to the server.</param>
        /// <param name="secureConnectionOnly">Refuses to open a plain link.</param>
        /// <param name="timeoutMilliseconds">Time allowed for connecting and the TLS handshake; 0 or
        /// less waits without limit.</param>
        /// <returns>The open connection.</returns>
        /// <exception cref="TimeoutException">The link did not open in time.</exception>
        public async Task<ICommConnection> ConnectAsync(string host, int port, X509Certificate clientCertificate = null, bool secureConnectionOnly = false, int timeoutMilliseconds = -1)
        {
            if (Configuration.Protocol is not MessageProtocolHandler protocol)
            {
                throw new InvalidOperationException("Comm connections need a message protocol handler.");
            }

            if (secureConnectionOnly && !Configuration.Ssl)
            {
                throw new AuthenticationException($"{host}:{port}: Only secure connections are allowed but SSL is off.");
            }

            using var timeout = timeoutMilliseconds > 0 ? new CancellationTokenSource(timeoutMilliseconds) : new CancellationTokenSource();
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                await socket.ConnectAsync(host, port, timeout.Token).ConfigureAwait(false);
                var certificate = clientCertificate ?? Configuration.LocalCertificate;
                var link = await OpenLinkAsync(socket, !Configuration.Ssl ? null : (ssl, check, revocation) => ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                {
                    TargetHost = host,
                    ClientCertificateContext = certificate == null ? null : SslStreamCertificateContext.Create(certificate as X509Certificate2 ?? new X509Certificate2(certificate), null),
                    CertificateRevocationCheckMode = revocation,
                    RemoteCertificateValidationCallback = check
                }, timeout.Token)).ConfigureAwait(false);
                _ = link.Start();
                return protocol.GetConnection(link) ?? throw new IOException($"{host}:{port}: The link closed while opening.");
            }
            catch (OperationCanceledException) when (timeout.IsCancellationRequested)
            {
                socket.Dispose();
                throw new TimeoutException($"{host}:{port}: Connecting timed out.");
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Closes every link of this environment.
        /// </summary>
        public virtual void Stop()
        {
            foreach (var link in _links.Keys)
            {
                link.Disconnect();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }

        internal static SSLError ToSslError(SslPolicyErrors errors)
        {
            return (SSLError)(int)errors;
        }

        /// <summary>
        /// Opens a link over the socket, first running the TLS handshake when one is given; the
        /// peer is taken whatever its certificate, and the outcome of the check stays on the link
        /// for the callers to judge.
        /// </summary>
        /// <param name="socket">The connected socket.</param>
        /// <param name="handshake">Runs the handshake with the certificate check and the revocation
        /// mode to use; null opens a plain link.</param>
        internal async Task<TcpDataLink> OpenLinkAsync(Socket socket, Func<SslStream, RemoteCertificateValidationCallback, X509RevocationMode, Task> handshake)
        {
            Stream stream = new NetworkStream(socket, false);
            SSLError sslError = SSLError.NotEncrypted;
            X509Certificate remoteCertificate = null;
            if (handshake != null)
            {
                var ssl = new SslStream(stream, false);
                await handshake(ssl, (_, _, _, errors) =>
                {
                    sslError = ToSslError(errors);
                    return true;
                }, Configuration.CheckCertificateRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck).ConfigureAwait(false);
                stream = ssl;
                remoteCertificate = ssl.RemoteCertificate;
                if (remoteCertificate == null)
                {
                    sslError |= SSLError.RemoteCertificateNotAvailable;
                }
            }

            var link = new TcpDataLink(Configuration, socket, stream, handshake != null, sslError, remoteCertificate);
            Track(link);
            return link;
        }

        /// <summary>
        /// Keeps the link until it closes, so <see cref="Stop"/> can close it.
        /// </summary>
        internal void Track(DataLink link)
        {
            _links[link] = 0;
            link.Closed += l => _links.TryRemove(l, out _);
            if (!link.IsConnected)
            {
                _links.TryRemove(link, out _);
            }
        }
    }
}
