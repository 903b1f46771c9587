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
            int n;
            while (read < count && (n = stream.Read(buffer, read, count - read)) > 0)
            {
                read += n;
            }

            return new ArraySegment<byte>(buffer, 0, read);
        }
    }
}
