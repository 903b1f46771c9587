using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Registration of a device.
    /// </summary>
    public class DeviceRegistrationMsg : Message
    {
        public DeviceRegistrationMsg()
            : base((int)MessageType.DeviceRegistration)
        {
        }
    }
}
