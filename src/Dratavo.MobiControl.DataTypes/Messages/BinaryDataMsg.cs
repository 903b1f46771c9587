using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A block of binary data from a device.
    /// </summary>
    public class BinaryDataMsg : Message
    {
        public BinaryDataMsg()
            : base((int)MessageType.BinaryData)
        {
        }
    }
}
