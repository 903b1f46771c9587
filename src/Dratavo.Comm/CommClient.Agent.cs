using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using Dratavo.Comm.Protocol;

namespace Dratavo.Comm
{
    /// <summary>
    /// The members the device agent's comm manager uses: connect with or without an HTTP proxy,
    /// a connected event, pulse setting and disconnect.
    /// </summary>
    public partial class CommClient
    {
        /// <summary>Raised with true once connected and false when a connect failed.</summary>
        public event EventHandler<bool> Connected;

        /// <summary>Version wanted for the link; frames are written with <see cref="MessageHeader.CurrentVersion"/>.</summary>
        public CommVersion CommVersion { get; set; }

        /// <summary>Whether this side sends pulses on the connection once made.</summary>
        public bool PulseEnabled { get; set; } = true;

        public async Task<bool> ConnectAsync(string host, int port)
        {
            return await ConnectAsync(host, port, (System.Security.Cryptography.X509Certificates.X509Certificate2)null).ConfigureAwait(false) && Connect();
        }

        /// <summary>
        /// Connects to the server through an HTTP proxy (CONNECT tunnel), then opens the TLS link.
        /// </summary>
        public async Task<bool> ConnectAsync(WebProxy proxy, string host, int port)
        {
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                await socket.ConnectAsync(proxy.Address.Host, proxy.Address.Port).ConfigureAwait(false);
                var request = new StringBuilder($"CONNECT {host}:{port} HTTP/1.1\r\nHost: {host}:{port}\r\n");
                if (proxy.Credentials is NetworkCredential credential && !string.IsNullOrEmpty(credential.UserName))
                {
                    request.Append("Proxy-Authorization: Basic ")
                        .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credential.UserName}:{credential.Password}")))
                        .Append("\r\n");
                }

                await socket.SendAsync(Encoding.ASCII.GetBytes(request.Append("\r\n").ToString()), SocketFlags.None).ConfigureAwait(false);
                var reply = new StringBuilder();
                var one = new byte[1];
                while (!reply.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    if (await socket.ReceiveAsync(one, SocketFlags.None).ConfigureAwait(false) == 0)
                    {
                        throw new IOException("The proxy closed the connection.");
                    }

                    reply.Append((char)one[0]);
                }

                var status = reply.ToString().Split(' ', 3);
                if (status.Length < 2 || status[1] != "200")
                {
                    throw new IOException($"The proxy refused the tunnel: {reply.ToString().Split('\r')[0]}");
                }

                var link = await OpenLinkAsync(socket, !Configuration.Ssl ? null : (ssl, check, revocation) => ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                {
                    TargetHost = host,
                    CertificateRevocationCheckMode = revocation,
                    RemoteCertificateValidationCallback = check
                })).ConfigureAwait(false);
                _ = link.Start();
                _connection = ((MessageProtocolHandler)Configuration.Protocol).GetConnection(link) ?? throw new IOException($"{host}:{port}: The link closed while opening.");
            }
            catch
            {
                socket.Dispose();
                throw;
            }

            TunnelConnection = new Protocol.Tunnelling.TunnelConnection(_connection);
            return _connection.DataLink.IsConnected && Connect();
        }

        /// <summary>Ends the connection to the server.</summary>
        public void Disconnect() => _connection?.Disconnect();

        /// <summary>Ends the connection to the server.</summary>
        public void Close() => Disconnect();

        private bool Connect()
        {
            _connection.PulseEnabled = PulseEnabled;
            Connected?.Invoke(this, true);
            return true;
        }
    }
}
