namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Header flags of a frame.
    /// </summary>
    [Flags]
    public enum MessageFlags : byte
    {
        None = 0,

        /// <summary>The sender waits for a reply with the same sequence number.</summary>
        Request = 1,

        /// <summary>The frame answers the request with the same sequence number.</summary>
        Response = 2,

        /// <summary>A response whose payload is the error text.</summary>
        Error = 4,

        /// <summary>Keep-alive; the sequence field holds the sender's pulse interval in seconds.</summary>
        Pulse = 8,

        /// <summary>Asks the peer to send pulses (sequence 1) or to stop (sequence 0).</summary>
        Control = 16
    }
}
