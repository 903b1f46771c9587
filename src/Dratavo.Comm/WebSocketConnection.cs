using System.Net;
using System.Net.WebSockets;

namespace Dratavo.Comm
{
    /// <summary>
    /// A link over an accepted web socket; each binary or text message is one frame.
    /// </summary>
    public class WebSocketConnection : DataLink, IDisposable
    {
        private readonly object _writeLock = new object();
        private readonly EndPoint _remoteEndPoint;
        private readonly EndPoint _localEndPoint;
        private readonly bool _encrypted;
        private WebSocket _webSocket;

        public WebSocketConnection(ConnectionConfiguration configuration)
            : base(configuration)
        {
        }

        internal WebSocketConnection(ConnectionConfiguration configuration, EndPoint remoteEndPoint, EndPoint localEndPoint, bool encrypted)
            : base(configuration)
        {
            _remoteEndPoint = remoteEndPoint;
            _localEndPoint = localEndPoint;
            _encrypted = encrypted;
        }

        public override EndPoint RemoteEndPoint => _remoteEndPoint;

        public override EndPoint LocalEndPoint => _localEndPoint;

        public override bool IsEncrypted => _encrypted;

        public override ConnectionType ConnectionType => ConnectionType.WebSocket;

        /// <summary>
        /// Runs the link over the given socket; the task ends when the link closes.
        /// </summary>
        public Task Process(WebSocket webSocket)
        {
            _webSocket = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
            Open();
            return ReceiveAsync();
        }

        public override void Send(ReadOnlySpan<byte> frame)
        {
            if (!IsConnected || _webSocket == null)
            {
                throw new IOException($"{this}: The link is closed.");
            }

            var data = frame.ToArray();
            try
            {
                // A web socket takes one send at a time.
                lock (_writeLock)
                {
                    _webSocket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
                Close(true);
                throw new IOException($"{this}: Sending failed.", ex);
            }

            Configuration.NetworkStats.Sent(data.Length);
        }

        public void Dispose()
        {
            Disconnect();
        }

        protected override async Task<byte[]> ReceiveFrameAsync()
        {
            using var message = new MemoryStream();
            var buffer = new byte[8192];
            while (true)
            {
                var result = await _webSocket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }

                message.Write(buffer, 0, result.Count);
                if (message.Length > MaxFrameLength)
                {
                    throw new InvalidDataException("Web socket message too long.");
                }

                if (result.EndOfMessage)
                {
                    return message.ToArray();
                }
            }
        }

        protected override void CloseTransport()
        {
            _webSocket?.Abort();
            _webSocket?.Dispose();
        }
    }
}
