namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Queued by the protocol handler when a link opens or closes; it never goes on the wire.
    /// Register a subclass with <see cref="MessageFactory"/> to act on it.
    /// </summary>
    public class CommNotifyMsg : Message
    {
        public const int MessageTypeId = 255;

        public CommNotifyMsg()
            : base(MessageTypeId)
        {
        }

        public enum NotifyTypes
        {
            Connected,

            /// <summary>The link closed, or (without the broken-pipe notice) was lost.</summary>
            Disconnected,

            /// <summary>The peer or the network ended the link; sent with the broken-pipe notice on.</summary>
            SocketDisconnected
        }

        public NotifyTypes NotifyType { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((byte)NotifyType);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            NotifyType = (NotifyTypes)reader.ReadByte();
        }
    }
}
