using System.Threading.Channels;

namespace Dratavo.Comm.Protocol.Tunnelling
{
    /// <summary>
    /// The tunnel traffic of one comm connection: sends <see cref="TunnelMessage"/>s and hands out
    /// the received ones in order; when the link closes a StopTunnelling unit ends the stream.
    /// </summary>
    /// <remarks>
    /// The connection's message queue must process in order (UseSynchronizationContext) for the
    /// data to arrive in order.
    /// </remarks>
    public sealed class TunnelConnection
    {
        private readonly Channel<PocketMessage> _received = Channel.CreateUnbounded<PocketMessage>();
        private readonly ICommConnection _connection;

        static TunnelConnection()
        {
            MessageFactory.Register<TunnelDataMsg>();
        }

        public TunnelConnection(ICommConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _connection.UserContext = this;
            if (connection.DataLink is DataLink link)
            {
                link.Closed += _ => Received(new PocketMessage(ReadOnlySpan<byte>.Empty) { MessageType = (int)TunnelMessage.MessageTypes.StopTunnelling });
                if (!link.IsConnected)
                {
                    _received.Writer.TryComplete();
                }
            }
        }

        public void Send(TunnelMessage message)
        {
            _connection.Send(new TunnelDataMsg { TunnelType = (int)message.Type, SessionId = message.SessionId, Data = message.Payload.ToArray() });
        }

        /// <summary>
        /// Waits for the next received unit; a closed tunnel gives StopTunnelling.
        /// </summary>
        public async Task<PocketMessage> WaitAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await _received.Reader.ReadAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (ChannelClosedException)
            {
                return new PocketMessage(ReadOnlySpan<byte>.Empty) { MessageType = (int)TunnelMessage.MessageTypes.StopTunnelling };
            }
        }

        internal void Received(PocketMessage message)
        {
            if (!_received.Writer.TryWrite(message))
            {
                message.Dispose();
            }
        }
    }
}
