using System.Collections.Concurrent;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The session of one link of a <see cref="MessageProtocolHandler"/>.
    /// </summary>
    internal sealed class CommConnection : ICommConnection
    {
        private static int _lastId;

        private readonly MessageProtocolHandler _handler;
        private readonly ConcurrentDictionary<int, TaskCompletionSource<Message>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<Message>>();
        private readonly long _openedTicks = Environment.TickCount64;
        private int _lastSequence;
        private long _lastSentTicks = Environment.TickCount64;
        private long _lastReceivedTicks = Environment.TickCount64;
        private DateTime _lastActiveTime = DateTime.UtcNow;

        public CommConnection(MessageProtocolHandler handler, IConnection dataLink)
        {
            _handler = handler;
            DataLink = dataLink;
            Id = Interlocked.Increment(ref _lastId);
        }

        public int Id { get; }

        public IConnection DataLink { get; }

        public bool PulseEnabled { get; set; } = true;

        public bool IsAuthenticated { get; set; }

        public object UserContext { get; set; }

        public DateTime LastActiveTime => _lastActiveTime;

        /// <summary>
        /// Gets or sets the pulse interval the peer announced, in seconds; 0 until its first pulse.
        /// </summary>
        internal int PeerPulseInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether one of the handler's authentication messages
        /// arrived.
        /// </summary>
        internal bool AuthMessageSeen { get; set; }

        internal int MessagesBeforeAuth { get; set; }

        /// <summary>
        /// Gets or sets the processing of the last queued message, for in-order processing.
        /// </summary>
        internal Task ProcessingTail { get; set; } = Task.CompletedTask;

        internal long MillisecondsSinceSent => Environment.TickCount64 - Interlocked.Read(ref _lastSentTicks);

        internal long MillisecondsSinceReceived => Environment.TickCount64 - Interlocked.Read(ref _lastReceivedTicks);

        internal long MillisecondsSinceOpened => Environment.TickCount64 - _openedTicks;

        public void Send(Message message)
        {
            message.Flags &= ~(MessageFlags.Request | MessageFlags.Response | MessageFlags.Error);
            message.Sequence = NextSequence();
            Write(message);
        }

        public void SendNotify(Message message)
        {
            Write(message);
        }

        public void SendReply(Message message)
        {
            message.Flags = (message.Flags & ~(MessageFlags.Request | MessageFlags.Error)) | MessageFlags.Response;
            Write(message);
        }

        public async Task<Message> SendRequestAsync(Message message, int timeoutMilliseconds)
        {
            message.Flags = (message.Flags & ~(MessageFlags.Response | MessageFlags.Error)) | MessageFlags.Request;
            message.Sequence = NextSequence();
            var reply = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[message.Sequence] = reply;
            try
            {
                Write(message);
                if (timeoutMilliseconds > 0 && await Task.WhenAny(reply.Task, Task.Delay(timeoutMilliseconds)).ConfigureAwait(false) != reply.Task)
                {
                    return null;
                }

                return await reply.Task.ConfigureAwait(false);
            }
            finally
            {
                _pending.TryRemove(message.Sequence, out _);
            }
        }

        public void Disconnect()
        {
            DataLink.Disconnect();
        }

        public override string ToString()
        {
            return DataLink.ToString();
        }

        /// <summary>
        /// Hands a received reply to its waiting request.
        /// </summary>
        /// <returns>False if no request waits for the sequence number.</returns>
        internal bool Complete(int sequence, Func<Message> reply, string error)
        {
            if (!_pending.TryRemove(sequence, out var waiting))
            {
                return false;
            }

            if (error != null)
            {
                waiting.TrySetException(new InvalidOperationException(error));
            }
            else
            {
                waiting.TrySetResult(reply());
            }

            return true;
        }

        /// <summary>
        /// Cancels every request still waiting; called when the link closes.
        /// </summary>
        internal void CancelPending()
        {
            foreach (var sequence in _pending.Keys)
            {
                if (_pending.TryRemove(sequence, out var waiting))
                {
                    waiting.TrySetCanceled();
                }
            }
        }

        internal void Received(bool active)
        {
            Interlocked.Exchange(ref _lastReceivedTicks, Environment.TickCount64);
            if (active)
            {
                _lastActiveTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Answers a request with an error.
        /// </summary>
        internal void SendError(Message request, string error)
        {
            WriteFrame(new MessageHeader(MessageFlags.Response | MessageFlags.Error, request.Type, request.Sequence).ToFrame(Encoding.UTF8.GetBytes(error ?? string.Empty)));
        }

        internal void WriteFrame(byte[] frame)
        {
            DataLink.Send(frame);
            Interlocked.Exchange(ref _lastSentTicks, Environment.TickCount64);
        }

        private int NextSequence()
        {
            return Interlocked.Increment(ref _lastSequence);
        }

        private void Write(Message message)
        {
            var frame = message.ToFrame();
            WriteFrame(frame);
            _handler.Sent(this, message, frame);
        }
    }
}
