using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A script for one device.
    /// </summary>
    public class SendScriptToDeviceMsg : Message
    {
        public SendScriptToDeviceMsg()
            : base((int)MessageType.SendScriptToDevice)
        {
        }
    }
}
