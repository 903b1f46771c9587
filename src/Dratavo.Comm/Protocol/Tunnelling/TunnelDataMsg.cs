namespace Dratavo.Comm.Protocol.Tunnelling
{
    /// <summary>
    /// Carries a <see cref="TunnelMessage"/> over a comm link; on arrival it is handed to the
    /// <see cref="TunnelConnection"/> of the link.
    /// </summary>
    internal sealed class TunnelDataMsg : Message
    {
        public const int MessageTypeId = 252;

        public TunnelDataMsg()
            : base(MessageTypeId)
        {
        }

        public int TunnelType { get; set; }

        public int SessionId { get; set; }

        public byte[] Data { get; set; } = [];

        public override void Process()
        {
            if (Connection?.UserContext is TunnelConnection tunnel)
            {
                tunnel.Received(new PocketMessage(Data) { MessageType = TunnelType });
            }
            else
            {
                Log.Warning("{0}: Tunnel data for session {1} without a tunnel.", Connection, SessionId);
            }
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(TunnelType);
            writer.Write(SessionId);
            writer.Write(Data.Length);
            writer.Write(Data);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            TunnelType = reader.ReadInt32();
            SessionId = reader.ReadInt32();
            Data = reader.ReadBytes(reader.ReadInt32());
        }
    }
}
