using System.Collections.Concurrent;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Turns the frames of the links into messages: pairs replies with their requests, queues the
    /// other messages for processing, and keeps links alive with pulses.
    /// </summary>
    /// <remarks>
    /// Each side sends a pulse after <see cref="PulseInterval"/> seconds without sending anything,
    /// and drops a link after three of the peer's pulse intervals without receiving anything.
    /// </remarks>
    public class MessageProtocolHandler : IProtocolHandler, IDisposable
    {
        /// <summary>
        /// Number of the peer's pulse intervals after which a silent link is dropped.
        /// </summary>
        private const int MissedPulses = 3;

        private readonly ConcurrentDictionary<IConnection, CommConnection> _connections = new ConcurrentDictionary<IConnection, CommConnection>();
        private readonly object _timerLock = new object();
        private Timer _checkTimer;
        private HashSet<int> _authMessages;
        private int _authTimeoutMilliseconds;
        private int _maxMessagesBeforeAuth;

        [Flags]
        public enum ConnectionStatusNotifyFlags
        {
            None = 0,
            OnConnect = 1,
            OnDisconnect = 2,

            /// <summary>A link ended by the peer or the network is told as SocketDisconnected.</summary>
            OnBrokenPipe = 4
        }

        /// <summary>
        /// Gets or sets a value indicating whether messages are logged with their [MessageLog]
        /// members.
        /// </summary>
        public static bool LogMessageDetails { get; set; }

        public string Name { get; set; }

        public MessageQueue Queue { get; } = new MessageQueue();

        /// <summary>
        /// Gets or sets the pulse interval in seconds; 0 sends no pulses.
        /// </summary>
        public int PulseInterval { get; set; } = 30;

        /// <summary>
        /// Gets or sets how much is logged: 1 opened and closed links, 2 also every message sent
        /// and received.
        /// </summary>
        public int DebugLevel { get; set; }

        /// <summary>
        /// Gets or sets the handler that lets a tracer follow the traffic.
        /// </summary>
        public DebugHandler DebugHandler { get; set; }

        /// <summary>
        /// Gets or sets the link changes queued as <see cref="CommNotifyMsg"/>.
        /// </summary>
        public ConnectionStatusNotifyFlags StatusNotifyFlags { get; set; } = ConnectionStatusNotifyFlags.OnConnect | ConnectionStatusNotifyFlags.OnDisconnect;

        public event EventHandler<IConnection> OnConnectionClosed;

        public void Start()
        {
            Queue.Start();
        }

        public void Stop()
        {
            Queue.Stop();
        }

        /// <summary>
        /// Makes every new link start with one of the given messages.
        /// </summary>
        /// <param name="messageTypes">Types of the messages that open a session.</param>
        /// <param name="timeoutMilliseconds">Time a new link has to send one of them before it is dropped.</param>
        /// <param name="maxMessagesBeforeAuth">Other messages ignored before one of them; one more drops the link.</param>
        public void RegisterAuthMessages(IEnumerable<int> messageTypes, int timeoutMilliseconds, int maxMessagesBeforeAuth)
        {
            _authTimeoutMilliseconds = timeoutMilliseconds;
            _maxMessagesBeforeAuth = maxMessagesBeforeAuth;
            _authMessages = new HashSet<int>(messageTypes);
        }

        public void OnConnected(IConnection connection)
        {
            var commConnection = new CommConnection(this, connection);
            _connections[connection] = commConnection;
            lock (_timerLock)
            {
                _checkTimer ??= new Timer(_ => CheckConnections(), null, 1000, 1000);
            }
            if (DebugLevel >= 1)
            {
                Log.Debug("{0}: Connected ({1}).", connection, Name);
            }

            DebugHandler?.Notify(commConnection, true);
            if ((StatusNotifyFlags & ConnectionStatusNotifyFlags.OnConnect) != 0)
            {
                Notify(commConnection, CommNotifyMsg.NotifyTypes.Connected);
            }
        }

        public void OnClosed(IConnection connection)
        {
            if (!_connections.TryRemove(connection, out var commConnection))
            {
                return;
            }

            if (DebugLevel >= 1)
            {
                Log.Debug("{0}: Disconnected ({1}).", connection, Name);
            }

            commConnection.CancelPending();
            DebugHandler?.Notify(commConnection, false);
            try
            {
                OnConnectionClosed?.Invoke(this, connection);
            }
            catch (Exception ex)
            {
                Log.Error("{0}: Error in a connection-closed handler: {1}", connection, ex);
            }

            bool brokenPipe = (connection as DataLink)?.ClosedByPeer == true && (StatusNotifyFlags & ConnectionStatusNotifyFlags.OnBrokenPipe) != 0;
            if (brokenPipe || (StatusNotifyFlags & ConnectionStatusNotifyFlags.OnDisconnect) != 0)
            {
                Notify(commConnection, brokenPipe ? CommNotifyMsg.NotifyTypes.SocketDisconnected : CommNotifyMsg.NotifyTypes.Disconnected);
            }
        }

        public bool Process(IConnection connection, Stream stream)
        {
            if (!_connections.TryGetValue(connection, out var commConnection))
            {
                return false;
            }

            var frame = new byte[stream.Length - stream.Position];
            stream.ReadExactly(frame);
            if (!MessageHeader.TryRead(frame, out var header))
            {
                return false;
            }

            bool pulse = (header.Flags & (MessageFlags.Pulse | MessageFlags.Control)) != 0;
            commConnection.Received(!pulse);
            if ((header.Flags & MessageFlags.Pulse) != 0)
            {
                commConnection.PeerPulseInterval = header.Sequence;
                return true;
            }

            if ((header.Flags & MessageFlags.Control) != 0)
            {
                commConnection.PulseEnabled = header.Sequence != 0;
                return true;
            }

            if ((header.Flags & MessageFlags.Response) != 0)
            {
                string error = (header.Flags & MessageFlags.Error) != 0 ? Encoding.UTF8.GetString(frame, MessageHeader.Size, frame.Length - MessageHeader.Size) : null;
                if (commConnection.Complete(header.Sequence, () => Read(frame, header.Type, commConnection), error) || error != null)
                {
                    return true;
                }
            }

            var message = Read(frame, header.Type, commConnection);
            if (message == null)
            {
                Log.Warning("{0}: Message type {1} is unknown.", connection, header.Type);
                if ((header.Flags & MessageFlags.Request) != 0)
                {
                    commConnection.SendError(new UnknownMessage(header.Type, header.Sequence), $"Message type {header.Type} is unknown.");
                }

                return true;
            }

            if (!Authenticate(commConnection, header.Type))
            {
                return true;
            }

            DebugHandler?.Trace(commConnection, message, frame, true);
            if (DebugLevel >= ProtocolDebugLevel.DebugAll)
            {
                Log.Debug("{0}: Received {1}.", connection, message);
            }

            if (message is CommDebugMsg debugMsg && DebugHandler != null && debugMsg.Command is CommDebugMsg.DebugCommand.Start or CommDebugMsg.DebugCommand.Stop)
            {
                DebugHandler.Handle(debugMsg);
                return true;
            }

            Queue.Enqueue(message, commConnection);
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the session of a link, or null once the link closed.
        /// </summary>
        internal ICommConnection GetConnection(IConnection connection)
        {
            return _connections.TryGetValue(connection, out var commConnection) ? commConnection : null;
        }

        /// <summary>
        /// Called for every message a connection of this handler sent.
        /// </summary>
        internal void Sent(CommConnection connection, Message message, byte[] frame)
        {
            DebugHandler?.Trace(connection, message, frame, false);
            if (DebugLevel >= ProtocolDebugLevel.DebugAll)
            {
                Log.Debug("{0}: Sent {1}.", connection, message);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                lock (_timerLock)
                {
                    _checkTimer?.Dispose();
                    _checkTimer = null;
                }
            }
        }

        private static Message Read(byte[] frame, int type, ICommConnection connection)
        {
            var message = MessageFactory.Create(type) ?? (type == CommDebugMsg.MessageTypeId ? new CommDebugMsg() : null);
            if (message != null)
            {
                message.Deserialize(new MemoryStream(frame, false));
                message.Connection = connection;
            }

            return message;
        }

        /// <summary>
        /// Lets a message through once the link has sent one of the authentication messages.
        /// </summary>
        private bool Authenticate(CommConnection connection, int type)
        {
            var authMessages = _authMessages;
            if (authMessages == null || connection.AuthMessageSeen)
            {
                return true;
            }

            if (authMessages.Contains(type))
            {
                connection.AuthMessageSeen = true;
                return true;
            }

            if (++connection.MessagesBeforeAuth > _maxMessagesBeforeAuth)
            {
                Log.Warning("{0}: Too many messages before authentication.", connection);
                connection.Disconnect();
            }

            return false;
        }

        private void Notify(CommConnection connection, CommNotifyMsg.NotifyTypes notifyType)
        {
            var notify = MessageFactory.Create(CommNotifyMsg.MessageTypeId) as CommNotifyMsg ?? new CommNotifyMsg();
            notify.NotifyType = notifyType;
            notify.Connection = connection;
            Queue.Enqueue(notify, connection);
        }

        /// <summary>
        /// Sends the pulses that are due and drops the links that went silent or did not
        /// authenticate in time; runs every second while the handler has links.
        /// </summary>
        private void CheckConnections()
        {
            lock (_timerLock)
            {
                if (_connections.IsEmpty)
                {
                    _checkTimer?.Dispose();
                    _checkTimer = null;
                    return;
                }
            }

            int pulseInterval = PulseInterval;
            foreach (var connection in _connections.Values)
            {
                try
                {
                    if (_authMessages != null && !connection.AuthMessageSeen && connection.MillisecondsSinceOpened > _authTimeoutMilliseconds)
                    {
                        Log.Warning("{0}: Not authenticated in time.", connection);
                        connection.Disconnect();
                        continue;
                    }

                    if (!connection.PulseEnabled)
                    {
                        continue;
                    }

                    if (connection.PeerPulseInterval > 0 && connection.MillisecondsSinceReceived > MissedPulses * connection.PeerPulseInterval * 1000L)
                    {
                        Log.Warning("{0}: No pulse from the peer, dropping the connection.", connection);
                        connection.Disconnect();
                        continue;
                    }

                    if (pulseInterval > 0 && connection.MillisecondsSinceSent >= pulseInterval * 1000L)
                    {
                        connection.WriteFrame(new MessageHeader(MessageFlags.Pulse, 0, pulseInterval).ToFrame());
                    }
                }
                catch (IOException)
                {
                    // A failed send has already closed the link.
                }
            }
        }

        /// <summary>
        /// Stands for a request of an unknown type when answering it.
        /// </summary>
        private sealed class UnknownMessage : Message
        {
            public UnknownMessage(int type, int sequence)
                : base(type)
            {
                Sequence = sequence;
            }
        }
    }
}
