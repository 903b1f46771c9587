using System.Buffers.Binary;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The version byte of a frame header; frames written here carry <see cref="MessageHeader.CurrentVersion"/>.
    /// </summary>
    public enum CommVersion : byte
    {
        V2_08 = MessageHeader.CurrentVersion
    }

    public readonly partial struct MessageHeader
    {
        /// <summary>
        /// Reads the header of the frame at the stream's position without consuming it.
        /// </summary>
        /// <param name="stream">A readable, seekable stream positioned at the start of a frame.</param>
        /// <param name="length">Set to the length of the whole frame, header included.</param>
        /// <param name="version">Set to the frame's version byte.</param>
        /// <param name="messageType">Set to the frame's message type.</param>
        /// <returns>False if the stream holds no whole header or the length is not a frame's.</returns>
        public static bool GetMessageInfo(Stream stream, ref int length, ref CommVersion version, ref int messageType)
        {
            ArgumentNullException.ThrowIfNull(stream);

            var head = new byte[Size];
            long start = stream.Position;
            int read = stream.ReadAtLeast(head, Size, false);
            stream.Position = start;

            int frameLength = BinaryPrimitives.ReadInt32LittleEndian(head);
            if (read < Size || frameLength < Size - 4 || frameLength > DataLink.MaxFrameLength)
            {
                return false;
            }

            length = frameLength + 4;
            version = (CommVersion)head[4];
            messageType = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(6));
            return true;
        }
    }
}
