namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Strings and blobs in message payloads: a blob is its length as an Int32, -1 for null, then
    /// its bytes; a string is written as <see cref="DratavoStreamWriter.Write(string)"/> writes it,
    /// null as empty.
    /// </summary>
    public static class DratavoStreamExtensions
    {
        public static void WriteDratavoString(this DratavoStreamWriter writer, string value)
        {
            writer.Write(value ?? string.Empty);
        }

        public static void WriteBlob(this DratavoStreamWriter writer, byte[] value)
        {
            if (value == null)
            {
                writer.Write(-1);
                return;
            }

            writer.WriteBlob(value.AsSpan());
        }

        public static void WriteBlob(this DratavoStreamWriter writer, ReadOnlySpan<byte> value)
        {
            writer.Write(value.Length);
            writer.Write(value);
        }

        public static byte[] ReadBlob(this DratavoStreamReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0)
            {
                return null;
            }

            var bytes = reader.ReadBytes(length);
            if (bytes.Length < length)
            {
                throw new EndOfStreamException();
            }

            return bytes;
        }
    }
}
