using System.IO;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Little-endian binary writer of the comm protocol. It does not own the stream: disposing the
    /// writer leaves the stream open for the caller.
    /// </summary>
    public class DratavoStreamWriter : BinaryWriter
    {
        public DratavoStreamWriter(Stream output)
            : base(output, Encoding.Unicode, leaveOpen: true)
        {
        }

        /// <summary>
        /// Writes a protocol string: its length in UTF-16 code units as an Int32, then the UTF-16LE code units.
        /// </summary>
        public override void Write(string value)
        {
            Write(value.Length);
            Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
