using System.Buffers.Binary;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The 12-byte frame header: length of the rest of the frame (int32), version (byte), flags
    /// (byte), message type (uint16) and sequence number (int32), all little-endian.
    /// </summary>
    public readonly partial struct MessageHeader
    {
        public const int Size = 12;

        public const byte CurrentVersion = 1;

        public MessageHeader(MessageFlags flags, int type, int sequence)
        {
            Flags = flags;
            Type = type;
            Sequence = sequence;
        }

        public MessageFlags Flags { get; }

        public int Type { get; }

        public int Sequence { get; }

        public static bool TryRead(ReadOnlySpan<byte> frame, out MessageHeader header)
        {
            header = default;
            if (frame.Length < Size || BinaryPrimitives.ReadInt32LittleEndian(frame) != frame.Length - 4)
            {
                return false;
            }

            header = new MessageHeader((MessageFlags)frame[5], BinaryPrimitives.ReadUInt16LittleEndian(frame.Slice(6)), BinaryPrimitives.ReadInt32LittleEndian(frame.Slice(8)));
            return true;
        }

        /// <summary>
        /// Builds a frame of this header and the given payload.
        /// </summary>
        public byte[] ToFrame(ReadOnlySpan<byte> payload = default)
        {
            var frame = new byte[Size + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
            frame[4] = CurrentVersion;
            frame[5] = (byte)Flags;
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(6), (ushort)Type);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(8), Sequence);
            payload.CopyTo(frame.AsSpan(Size));
            return frame;
        }
    }
}
