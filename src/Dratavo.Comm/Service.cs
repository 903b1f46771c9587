using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm
{
    /// <summary>
    /// A comm environment that also accepts links on listening end points.
    /// </summary>
    public class Service : CommEnvironment
    {
        /// <summary>
        /// Time allowed for an accepted peer to finish the TLS handshake, 30 seconds.
        /// </summary>
        private const int HandshakeTimeoutMilliseconds = 30000;

        private readonly List<Socket> _listeners = new List<Socket>();
        private readonly List<HttpListener> _webSocketListeners = new List<HttpListener>();
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Starts listening on the given end points; the IPv6 any address also takes IPv4 peers,
        /// and stands for the IPv4 any address where IPv6 is off.
        /// </summary>
        public void Start(IPEndPoint[] endPoints)
        {
            if (_cancellation.IsCancellationRequested)
            {
                _cancellation = new CancellationTokenSource();
            }

            foreach (var endPoint in endPoints)
            {
                var listener = Listen(endPoint);
                lock (_listeners)
                {
                    _listeners.Add(listener);
                }

                _ = AcceptLoopAsync(listener, _cancellation.Token);
            }
        }

        /// <summary>
        /// Accepts web socket links at ws(s)://+:port/servicePath/; the socket itself sends a
        /// keep-alive every pulse interval.
        /// </summary>
        public void StartWebSocketService(string servicePath, int port, int pulseIntervalMilliseconds, bool secure = true)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"{(secure ? "https" : "http")}://+:{port}/{servicePath?.Trim('/')}/");
            listener.Start();
            lock (_webSocketListeners)
            {
                _webSocketListeners.Add(listener);
            }

            _ = WebSocketLoopAsync(listener, TimeSpan.FromMilliseconds(Math.Max(pulseIntervalMilliseconds, 0)), secure);
        }

        /// <summary>
        /// Stops listening and closes every link.
        /// </summary>
        public override void Stop()
        {
            _cancellation.Cancel();
            lock (_listeners)
            {
                _listeners.ForEach(l => l.Dispose());
                _listeners.Clear();
            }

            lock (_webSocketListeners)
            {
                _webSocketListeners.ForEach(l => l.Close());
                _webSocketListeners.Clear();
            }

            base.Stop();
        }

        private static Socket Listen(IPEndPoint endPoint)
        {
            if (endPoint.Address.Equals(IPAddress.IPv6Any))
            {
                try
                {
                    var dualMode = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp) { DualMode = true };
                    try
                    {
                        dualMode.Bind(endPoint);
                        dualMode.Listen();
                        return dualMode;
                    }
                    catch
                    {
                        dualMode.Dispose();
                        throw;
                    }
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressFamilyNotSupported || ex.SocketErrorCode == SocketError.AddressNotAvailable)
                {
                    endPoint = new IPEndPoint(IPAddress.Any, endPoint.Port);
                }
            }

            var socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(endPoint);
            socket.Listen();
            return socket;
        }

        private async Task AcceptLoopAsync(Socket listener, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                Socket socket;
                try
                {
                    socket = await listener.AcceptAsync(cancellation).ConfigureAwait(false);
                }
                catch (Exception) when (cancellation.IsCancellationRequested)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    Log.Error("Accepting a connection failed: {0}", ex.Message);
                    continue;
                }

                _ = OpenAsync(socket);
            }
        }

        private async Task OpenAsync(Socket socket)
        {
            try
            {
                socket.NoDelay = true;
                using var timeout = new CancellationTokenSource(HandshakeTimeoutMilliseconds);
                bool encrypted = Configuration.Ssl && Configuration.LocalCertificate != null;
                var link = await OpenLinkAsync(socket, !encrypted ? null : (ssl, check, revocation) => ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                {
                    ServerCertificate = Configuration.LocalCertificate,
                    ClientCertificateRequired = Configuration.RequireClientCertificate,
                    CertificateRevocationCheckMode = revocation,
                    RemoteCertificateValidationCallback = check
                }, timeout.Token)).ConfigureAwait(false);
                await link.Start().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("{0}: Opening an accepted connection failed: {1}", socket.RemoteEndPoint, ex.Message);
                socket.Dispose();
            }
        }

        private async Task WebSocketLoopAsync(HttpListener listener, TimeSpan keepAlive, bool secure)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }

                _ = ServeWebSocketAsync(context, keepAlive, secure);
            }
        }

        private async Task ServeWebSocketAsync(HttpListenerContext context, TimeSpan keepAlive, bool secure)
        {
            try
            {
                var webSocket = await context.AcceptWebSocketAsync(null, keepAlive).ConfigureAwait(false);
                using var link = new WebSocketConnection(Configuration, context.Request.RemoteEndPoint, context.Request.LocalEndPoint, secure);
                Track(link);
                await link.Process(webSocket.WebSocket).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("{0}: Web socket connection failed: {1}", context.Request.RemoteEndPoint, ex.Message);
            }
        }
    }
}
