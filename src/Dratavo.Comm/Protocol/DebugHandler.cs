namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Sends copies of the traffic of a server to one attached tracer connection.
    /// </summary>
    /// <remarks>
    /// <see cref="DebugLevel"/> decides who may attach: 0 nobody, 1 only a tracer on a verified
    /// (certificate-checked or authenticated) connection, 2 any tracer. With
    /// <see cref="TracerAuthSettings"/> set, the tracer must also give its passcode inside its time
    /// window.
    /// </remarks>
    public class DebugHandler
    {
        private readonly object _lock = new object();

        /// <summary>
        /// Gets or sets a value indicating whether a tracer is attached and receiving traffic.
        /// </summary>
        public bool IsActive { get; set; }

        public int DebugLevel { get; set; }

        public CommTracerAuthSettings TracerAuthSettings { get; set; }

        public ICommConnection DebugConnection { get; private set; }

        public CommDebugMsg.DebugFlags DebugFlags { get; private set; }

        /// <summary>
        /// Detaches the tracer.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                IsActive = false;
                DebugConnection = null;
                DebugFlags = CommDebugMsg.DebugFlags.None;
            }
        }

        /// <summary>
        /// Sends raw traffic of a link to the tracer, if it asked for any of the flags.
        /// </summary>
        public void SendDebugMessage(PocketMessage msg, CommDebugMsg.DebugFlags flags, IConnection connection)
        {
            Send(new CommDebugMsg
            {
                Command = CommDebugMsg.DebugCommand.Trace,
                Flags = flags,
                Address = connection?.RemoteEndPointAsString,
                Data = msg?.Data.ToArray(),
                SubType = CommDebugMsg.DebugSubType.DebugCommon
            });
        }

        /// <summary>
        /// Attaches or detaches the tracer that sent the request, and answers it.
        /// </summary>
        internal void Handle(CommDebugMsg request)
        {
            var connection = request.Connection;
            if (request.Command == CommDebugMsg.DebugCommand.Stop)
            {
                if (DebugConnection == connection)
                {
                    Clear();
                }

                return;
            }

            if (request.Command != CommDebugMsg.DebugCommand.Start)
            {
                return;
            }

            bool allowed = IsAllowed(connection, request.Message);
            if (allowed)
            {
                lock (_lock)
                {
                    DebugConnection = connection;
                    DebugFlags = request.Flags;
                    IsActive = true;
                }
            }

            Log.Event("{0}: Tracer {1}.", connection, allowed ? "attached" : "refused");
            request.Command = allowed ? CommDebugMsg.DebugCommand.Accepted : CommDebugMsg.DebugCommand.Refused;
            request.Message = null;
            connection.SendReply(request);
        }

        /// <summary>
        /// Sends a copy of a message that a connection other than the tracer's sent or received.
        /// </summary>
        internal void Trace(ICommConnection connection, Message message, byte[] frame, bool inbound)
        {
            if (IsActive && connection != DebugConnection && message is not CommDebugMsg)
            {
                Send(new CommDebugMsg
                {
                    Command = CommDebugMsg.DebugCommand.Trace,
                    Flags = inbound ? CommDebugMsg.DebugFlags.Inbound : CommDebugMsg.DebugFlags.Outbound,
                    Message = message.ToString(),
                    Address = connection.DataLink.RemoteEndPointAsString,
                    Data = frame,
                    SubType = CommDebugMsg.DebugSubType.DebugCommon
                });
            }
        }

        /// <summary>
        /// Tells the tracer about a link that opened or closed, and detaches the tracer when its
        /// own link closed.
        /// </summary>
        internal void Notify(ICommConnection connection, bool opened)
        {
            if (!opened && connection == DebugConnection)
            {
                Clear();
                return;
            }

            if (IsActive && connection != DebugConnection)
            {
                Send(new CommDebugMsg
                {
                    Command = CommDebugMsg.DebugCommand.Event,
                    Flags = CommDebugMsg.DebugFlags.Connections,
                    Message = opened ? "Connected" : "Disconnected",
                    Address = connection.DataLink.RemoteEndPointAsString,
                    SubType = CommDebugMsg.DebugSubType.DebugCommon
                });
            }
        }

        private bool IsAllowed(ICommConnection connection, string passcode)
        {
            bool levelAllows = DebugLevel >= 2 || (DebugLevel == 1 && (connection.IsAuthenticated || connection.DataLink.IsSecure()));
            var auth = TracerAuthSettings;
            if (!levelAllows || auth == null)
            {
                return levelAllows;
            }

            var now = DateTime.UtcNow;
            return now > auth.ValidFromUtc && now < auth.ValidToUtc && string.Equals(auth.Passcode, passcode, StringComparison.Ordinal);
        }

        private void Send(CommDebugMsg msg)
        {
            var tracer = DebugConnection;
            if (!IsActive || tracer == null || (DebugFlags & msg.Flags) == 0)
            {
                return;
            }

            try
            {
                tracer.Send(msg);
            }
            catch (IOException)
            {
                Clear();
            }
        }
    }
}
