using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// The install status of a package on a device.
    /// </summary>
    public class InstallStatusMsg : Message
    {
        public InstallStatusMsg()
            : base((int)MessageType.InstallStatus)
        {
        }
    }
}
