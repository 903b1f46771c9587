namespace Dratavo.Comm
{
    /// <summary>
    /// Reads a frame's remaining bytes off the stream a protocol handler is given.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads up to <paramref name="count"/> bytes; the segment is shorter when the stream ends first.
        /// </summary>
        public static ArraySegment<byte> ReadBytes(this Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            int bytesRead;
            while (read < count && (bytesRead = stream.Read(buffer, read, count - read)) > 0)
            {
                read += bytesRead;
            }

            return new ArraySegment<byte>(buffer, 0, read);
        }
    }
}
