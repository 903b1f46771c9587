using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Unenrollment of a device.
    /// </summary>
    public class DeviceUnenrollMsg : Message
    {
        public DeviceUnenrollMsg()
            : base((int)MessageType.DeviceUnenroll)
        {
        }
    }
}
