using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// An alert raised by a device.
    /// </summary>
    public class AlertMsg : Message
    {
        public AlertMsg()
            : base((int)MessageType.Alert)
        {
        }
    }
}
