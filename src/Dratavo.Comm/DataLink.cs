using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm
{
    /// <summary>
    /// Base of the links: delivers every received frame to the protocol handler of its
    /// configuration and tells the handler when the link opens and closes.
    /// </summary>
    /// <remarks>
    /// A frame starts with its length as a little-endian 32-bit integer that counts the bytes after
    /// it; the handler is given the whole frame, length included.
    /// </remarks>
    public abstract class DataLink : IConnection
    {
        /// <summary>
        /// Longest frame accepted, 64 MB; a longer length prefix closes the link.
        /// </summary>
        internal const int MaxFrameLength = 64 * 1024 * 1024;

        private string _name;
        private int _closed;

        protected DataLink(ConnectionConfiguration configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public ConnectionConfiguration Configuration { get; }

        public string Name
        {
            get => _name ?? RemoteEndPointAsString;
            set => _name = value;
        }

        public abstract EndPoint RemoteEndPoint { get; }

        public abstract EndPoint LocalEndPoint { get; }

        public string RemoteEndPointAsString => RemoteEndPoint?.ToString() ?? string.Empty;

        public bool IsConnected => Volatile.Read(ref _closed) == 0;

        public abstract bool IsEncrypted { get; }

        public SSLError SslError { get; protected set; } = SSLError.NotEncrypted;

        public X509Certificate RemoteCertificate { get; protected set; }

        public virtual ConnectionType ConnectionType => ConnectionType.Tcp;

        /// <summary>
        /// Gets a value indicating whether the peer or the network ended the link, rather than a
        /// local <see cref="Disconnect"/>.
        /// </summary>
        internal bool ClosedByPeer { get; private set; }

        /// <summary>
        /// Raised once, after the handler has been told that the link closed.
        /// </summary>
        internal event Action<DataLink> Closed;

        public abstract void Send(ReadOnlySpan<byte> frame);

        public void Disconnect()
        {
            Close(false);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Tells the handler about the new link; called before the first frame is read.
        /// </summary>
        protected void Open()
        {
            Configuration.Protocol.OnConnected(this);
        }

        /// <summary>
        /// Reads frames until the link closes; the task ends with the link.
        /// </summary>
        protected async Task ReceiveAsync()
        {
            try
            {
                byte[] frame;
                while (IsConnected && (frame = await ReceiveFrameAsync().ConfigureAwait(false)) != null)
                {
                    Configuration.NetworkStats.Received(frame.Length);
                    if (!Deliver(frame))
                    {
                        Log.Error("{0}: Unexpected data received, closing the link.", this);
                        Close(false);
                        return;
                    }
                }
            }
            catch (Exception ex) when (IsConnected)
            {
                Log.Debug("{0}: Link lost: {1}", this, ex.Message);
            }

            Close(true);
        }

        /// <summary>
        /// Reads the next whole frame; null means the peer closed the link.
        /// </summary>
        protected abstract Task<byte[]> ReceiveFrameAsync();

        /// <summary>
        /// Releases the transport; called once, when the link closes.
        /// </summary>
        protected abstract void CloseTransport();

        /// <summary>
        /// Closes the link once; a send failure counts as a close by the peer.
        /// </summary>
        protected void Close(bool byPeer)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }

            ClosedByPeer = byPeer;
            try
            {
                CloseTransport();
            }
            catch (Exception ex)
            {
                Log.Debug("{0}: Error closing the link: {1}", this, ex.Message);
            }

            try
            {
                Configuration.Protocol.OnClosed(this);
            }
            finally
            {
                Closed?.Invoke(this);
            }
        }

        private bool Deliver(byte[] frame)
        {
            try
            {
                return Configuration.Protocol.Process(this, new MemoryStream(frame, 0, frame.Length, false, true));
            }
            catch (Exception ex)
            {
                Log.Error("{0}: Error processing a received frame: {1}", this, ex);
                return true;
            }
        }
    }
}
