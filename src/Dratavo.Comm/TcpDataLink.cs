using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm
{
    /// <summary>
    /// A link over a TCP socket, plain or wrapped in TLS.
    /// </summary>
    internal sealed class TcpDataLink : DataLink
    {
        private readonly Socket _socket;
        private readonly Stream _stream;
        private readonly object _writeLock = new object();
        private readonly EndPoint _remoteEndPoint;
        private readonly EndPoint _localEndPoint;
        private readonly bool _encrypted;

        public TcpDataLink(ConnectionConfiguration configuration, Socket socket, Stream stream, bool encrypted, SSLError sslError, X509Certificate remoteCertificate)
            : base(configuration)
        {
            _socket = socket;
            _stream = stream;
            _encrypted = encrypted;
            // The end points are kept, so logs can still name a link after its socket is gone.
            _remoteEndPoint = socket.RemoteEndPoint;
            _localEndPoint = socket.LocalEndPoint;
            SslError = sslError;
            RemoteCertificate = remoteCertificate;
        }

        public override EndPoint RemoteEndPoint => _remoteEndPoint;

        public override EndPoint LocalEndPoint => _localEndPoint;

        public override bool IsEncrypted => _encrypted;

        /// <summary>
        /// Hands the link to the handler and starts reading; the returned task ends when the link
        /// closes.
        /// </summary>
        public Task Start()
        {
            Open();
            return Task.Run(ReceiveAsync);
        }

        public override void Send(ReadOnlySpan<byte> frame)
        {
            if (!IsConnected)
            {
                throw new IOException($"{this}: The link is closed.");
            }

            bool lockTaken = false;
            try
            {
                if (CommEnvironment.UseSpinWait)
                {
                    // Spins while another send holds the link, until spinning would yield.
                    var spin = new SpinWait();
                    while (!(lockTaken = Monitor.TryEnter(_writeLock)) && !spin.NextSpinWillYield)
                    {
                        spin.SpinOnce();
                    }
                }

                if (!lockTaken)
                {
                    Monitor.Enter(_writeLock, ref lockTaken);
                }

                _stream.Write(frame);
                _stream.Flush();
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                Close(true);
                throw new IOException($"{this}: Sending failed.", ex);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_writeLock);
                }
            }

            Configuration.NetworkStats.Sent(frame.Length);
        }

        protected override async Task<byte[]> ReceiveFrameAsync()
        {
            var prefix = new byte[4];
            if (await _stream.ReadAtLeastAsync(prefix, 4, false).ConfigureAwait(false) < 4)
            {
                return null;
            }

            int length = BinaryPrimitives.ReadInt32LittleEndian(prefix);
            if (length <= 0 || length > MaxFrameLength)
            {
                throw new InvalidDataException($"Bad frame length {length}.");
            }

            var frame = new byte[length + 4];
            prefix.CopyTo(frame, 0);
            await _stream.ReadExactlyAsync(frame, 4, length).ConfigureAwait(false);
            return frame;
        }

        protected override void CloseTransport()
        {
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            _stream.Dispose();
            _socket.Dispose();
        }
    }
}
