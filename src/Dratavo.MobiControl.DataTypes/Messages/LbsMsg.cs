using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A location message of a device.
    /// </summary>
    public class LbsMsg : Message
    {
        public LbsMsg()
            : base((int)MessageType.Lbs)
        {
        }
    }
}
