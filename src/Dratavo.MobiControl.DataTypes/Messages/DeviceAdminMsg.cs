using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A device administration command.
    /// </summary>
    public class DeviceAdminMsg : Message
    {
        public DeviceAdminMsg()
            : base((int)MessageType.DeviceAdmin)
        {
        }
    }
}
