using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A notice from a device.
    /// </summary>
    public class DeviceNotifyMsg : Message
    {
        public DeviceNotifyMsg()
            : base((int)MessageType.DeviceNotify)
        {
        }
    }
}
