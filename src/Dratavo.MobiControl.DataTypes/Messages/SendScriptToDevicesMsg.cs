using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A script for devices.
    /// </summary>
    public class SendScriptToDevicesMsg : Message
    {
        public SendScriptToDevicesMsg()
            : base((int)MessageType.SendScriptToDevices)
        {
        }
    }
}
