using System.IO.Compression;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The test message a peer sends to measure a link: it carries a payload and asks the other side to
    /// answer with ReturnPayloadSize bytes at the given compression.
    /// </summary>
    public class CommTestMsg : Message
    {
        public const int MessageTypeId = (int)EMessage.COMM_TEST;

        public CommTestMsg()
            : base(MessageTypeId)
        {
        }

        [MessageLog]
        public int ReturnPayloadSize { get; set; }

        [MessageLog]
        public CompressionLevel CompressionLevel { get; set; }

        public byte[] Payload { get; set; } = [];

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ReturnPayloadSize);
            writer.Write((byte)CompressionLevel);
            writer.Write(Payload.Length);
            writer.Write(Payload);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ReturnPayloadSize = reader.ReadInt32();
            CompressionLevel = (CompressionLevel)reader.ReadByte();
            Payload = reader.ReadBytes(reader.ReadInt32());
        }
    }
}
