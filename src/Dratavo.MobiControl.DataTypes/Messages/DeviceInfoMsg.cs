using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Device information sent by a device.
    /// </summary>
    public class DeviceInfoMsg : Message
    {
        public DeviceInfoMsg()
            : base((int)MessageType.DeviceInfo)
        {
        }
    }
}
