using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A request for a directory listing of a device.
    /// </summary>
    public class DirectoryRequestMsg : Message
    {
        public DirectoryRequestMsg()
            : base((int)MessageType.DirectoryRequest)
        {
        }
    }
}
