using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// An envelope addressed to a named destination; its payload is binary data, or whole messages
    /// one after the other.
    /// </summary>
    public class MuxMsg : Message
    {
        public const int BinaryPayload = 1;

        public const int MessagePayload = 2;

        public MuxMsg()
            : base((int)MessageType.Mux)
        {
        }

        /// <summary>
        /// Gets or sets the name of the destination the envelope is routed to.
        /// </summary>
        [MessageLog]
        public string Destination { get; set; }

        /// <summary>
        /// Gets or sets what the payload holds: <see cref="BinaryPayload"/> or
        /// <see cref="MessagePayload"/>.
        /// </summary>
        [MessageLog]
        public int PayloadType { get; set; }

        public MemoryStream Payload { get; private set; } = new MemoryStream();

        public bool IsMessagePayload => PayloadType == MessagePayload;

        /// <summary>
        /// Appends binary data.
        /// </summary>
        public void AddBinaryPayload(byte[] data)
        {
            PayloadType = BinaryPayload;
            Payload.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads the next message of a message payload from the current position of
        /// <see cref="Payload"/>; null at the end or for a type no class is registered for.
        /// </summary>
        public Message GetNextMessage()
        {
            if (!IsMessagePayload || Payload.Length - Payload.Position < 4)
            {
                return null;
            }

            var lengthBytes = new byte[4];
            Payload.ReadExactly(lengthBytes);
            Payload.Position -= 4;
            var frame = new byte[BitConverter.ToInt32(lengthBytes, 0) + 4];
            if (frame.Length < 10 || Payload.Read(frame, 0, frame.Length) < frame.Length)
            {
                return null;
            }

            var message = MessageFactory.Create(BitConverter.ToUInt16(frame, 6));
            if (message != null)
            {
                message.Deserialize(new MemoryStream(frame, false));
                message.Connection = Connection;
            }

            return message;
        }

        public override void Clear()
        {
            base.Clear();
            Destination = null;
            PayloadType = 0;
            Payload = new MemoryStream();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(Destination);
            writer.Write(PayloadType);
            writer.WriteBlob(Payload.GetBuffer().AsSpan(0, (int)Payload.Length));
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Destination = reader.ReadDratavoString();
            PayloadType = reader.ReadInt32();
            Payload = new MemoryStream();
            Payload.Write(reader.ReadBlob() ?? Array.Empty<byte>());
            Payload.Position = 0;
        }
    }
}
