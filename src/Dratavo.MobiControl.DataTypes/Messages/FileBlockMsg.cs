using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// One block of a file transfer.
    /// </summary>
    public class FileBlockMsg : Message
    {
        public FileBlockMsg()
            : base((int)MessageType.FileBlock)
        {
        }
    }
}
