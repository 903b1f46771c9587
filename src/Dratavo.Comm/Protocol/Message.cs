using System.Reflection;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Base of the typed messages; a message travels as one frame: the header, then the payload
    /// its type writes.
    /// </summary>
    public abstract class Message
    {
        protected Message(int type)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the type number, under which <see cref="MessageFactory"/> creates the message.
        /// </summary>
        public int Type { get; }

        public MessageFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the sequence number that pairs a response with its request.
        /// </summary>
        public int Sequence { get; set; }

        public bool IsRequest => (Flags & MessageFlags.Request) != 0;

        public bool IsResponse => (Flags & MessageFlags.Response) != 0;

        /// <summary>
        /// Gets or sets the connection the message arrived on.
        /// </summary>
        public ICommConnection Connection { get; set; }

        /// <summary>
        /// Clears the payload; the header stays.
        /// </summary>
        public virtual void Clear()
        {
        }

        /// <summary>
        /// Writes the whole frame of the message.
        /// </summary>
        public void Serialize(Stream stream)
        {
            using var payload = new MemoryStream();
            using (var writer = new DratavoStreamWriter(payload))
            {
                SerializePayload(writer);
            }

            stream.Write(new MessageHeader(Flags, Type, Sequence).ToFrame(payload.GetBuffer().AsSpan(0, (int)payload.Length)));
        }

        /// <summary>
        /// Reads a whole frame written by <see cref="Serialize"/>.
        /// </summary>
        /// <exception cref="InvalidDataException">The frame is damaged or holds another type.</exception>
        /// <exception cref="EndOfStreamException">The frame is cut short.</exception>
        public void Deserialize(Stream stream)
        {
            var head = new byte[MessageHeader.Size];
            stream.ReadExactly(head);
            int length = BitConverter.ToInt32(head, 0);
            if (length < MessageHeader.Size - 4 || length > DataLink.MaxFrameLength)
            {
                throw new InvalidDataException($"{GetType().Name}: Bad frame length {length}.");
            }

            var frame = new byte[length + 4];
            head.CopyTo(frame, 0);
            stream.ReadExactly(frame, MessageHeader.Size, frame.Length - MessageHeader.Size);
            MessageHeader.TryRead(frame, out var header);
            if (header.Type != Type)
            {
                throw new InvalidDataException($"{GetType().Name}: Frame of message type {header.Type} where {Type} was expected.");
            }

            Flags = header.Flags;
            Sequence = header.Sequence;
            using var payload = new DratavoStreamReader(new MemoryStream(frame, MessageHeader.Size, frame.Length - MessageHeader.Size, false));
            DeserializePayload(payload);
        }

        /// <summary>
        /// Handles the message after it arrived; the default does nothing.
        /// </summary>
        public virtual void Process()
        {
        }

        /// <summary>
        /// Handles the message after it arrived; the default runs <see cref="Process"/>.
        /// </summary>
        public virtual Task ProcessAsync()
        {
            Process();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the message name, with the values of its [MessageLog] members while
        /// <see cref="MessageProtocolHandler.LogMessageDetails"/> is on.
        /// </summary>
        public override string ToString()
        {
            string name = MessageTypeAdapter.GetMessageTypeName?.Invoke(Type) ?? GetType().Name;
            if (!MessageProtocolHandler.LogMessageDetails)
            {
                return name;
            }

            const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var details = GetType().GetProperties(members).Where(p => p.IsDefined(typeof(MessageLogAttribute), true)).Select(p => $"{p.Name}={p.GetValue(this)}")
                .Concat(GetType().GetFields(members).Where(f => f.IsDefined(typeof(MessageLogAttribute), true)).Select(f => $"{f.Name}={f.GetValue(this)}"));
            return $"{name}({string.Join(", ", details)})";
        }

        protected virtual void SerializePayload(DratavoStreamWriter writer)
        {
        }

        protected virtual void DeserializePayload(DratavoStreamReader reader)
        {
        }

        /// <summary>
        /// Gets the whole frame of the message.
        /// </summary>
        internal byte[] ToFrame()
        {
            using var stream = new MemoryStream();
            Serialize(stream);
            return stream.ToArray();
        }
    }
}
