namespace Dratavo.Comm.Protocol.Tunnelling
{
    /// <summary>
    /// One unit of tunnel traffic of a session: shell or TCP data, or the end of the tunnel.
    /// </summary>
    public sealed class TunnelMessage : IDisposable
    {
        public enum MessageTypes
        {
            RemoteShellData = 1,
            StopTunnelling = 2
        }

        public TunnelMessage(int capacity)
        {
            Payload = new MemoryStream(Math.Max(capacity, 0));
        }

        public MessageTypes Type { get; set; }

        public int SessionId { get; set; }

        public MemoryStream Payload { get; }

        public void Dispose()
        {
            Payload.Dispose();
        }
    }
}
