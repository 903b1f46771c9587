namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Named values of <see cref="MessageProtocolHandler.DebugLevel"/>.
    /// </summary>
    public static class ProtocolDebugLevel
    {
        /// <summary>
        /// Logs opened and closed links and every message sent and received.
        /// </summary>
        public const int DebugAll = 2;
    }
}
