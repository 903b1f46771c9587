using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Information about a file in a transfer.
    /// </summary>
    public class FileInfoMsg : Message
    {
        public FileInfoMsg()
            : base((int)MessageType.FileInfo)
        {
        }
    }
}
