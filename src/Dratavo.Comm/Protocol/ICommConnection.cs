namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The message session over one data link.
    /// </summary>
    public interface ICommConnection
    {
        /// <summary>
        /// Gets the number of the connection, unique in the process.
        /// </summary>
        int Id { get; }

        IConnection DataLink { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this side sends keep-alive pulses and drops the
        /// link when the peer's pulses stop.
        /// </summary>
        bool PulseEnabled { get; set; }

        bool IsAuthenticated { get; set; }

        /// <summary>
        /// Gets or sets what the application keeps with the connection.
        /// </summary>
        object UserContext { get; set; }

        /// <summary>
        /// Gets the UTC time the last message arrived; pulses do not count.
        /// </summary>
        DateTime LastActiveTime { get; }

        /// <summary>
        /// Sends a message that expects no reply.
        /// </summary>
        void Send(Message message);

        /// <summary>
        /// Sends the message with its flags and sequence number unchanged, as when passing it on.
        /// </summary>
        void SendNotify(Message message);

        /// <summary>
        /// Sends the message as the reply to the request with the message's sequence number.
        /// </summary>
        void SendReply(Message message);

        /// <summary>
        /// Sends a request and waits for its reply.
        /// </summary>
        /// <param name="message">The request.</param>
        /// <param name="timeoutMilliseconds">Time to wait; 0 or less waits until the link closes.</param>
        /// <returns>The reply, or null when none came in time.</returns>
        /// <exception cref="TaskCanceledException">The link closed before the reply came.</exception>
        Task<Message> SendRequestAsync(Message message, int timeoutMilliseconds);

        void Disconnect();
    }
}
