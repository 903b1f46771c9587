using System.IO;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Little-endian binary reader of the comm protocol, the counterpart of <see cref="DratavoStreamWriter"/>.
    /// It does not own the stream: disposing the reader leaves the stream open for the caller.
    /// </summary>
    public class DratavoStreamReader : BinaryReader
    {
        public DratavoStreamReader(Stream input)
            : base(input, Encoding.Unicode, leaveOpen: true)
        {
        }

        /// <summary>
        /// Reads a string written by <see cref="DratavoStreamWriter.Write(string)"/>.
        /// </summary>
        public string ReadDratavoString()
        {
            var length = ReadInt32();
            var bytes = ReadBytes(length * 2);
            if (bytes.Length != length * 2)
                throw new EndOfStreamException();
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Reads a key string (<c>key=value;key=value</c>) stored as a protocol string.
        /// </summary>
        public DratavoKeyString ReadKeyString() => new DratavoKeyString(ReadDratavoString());
    }
}
