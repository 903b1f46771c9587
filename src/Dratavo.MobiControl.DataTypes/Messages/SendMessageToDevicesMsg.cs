using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A text message for devices.
    /// </summary>
    public class SendMessageToDevicesMsg : Message
    {
        public SendMessageToDevicesMsg()
            : base((int)MessageType.SendMessageToDevices)
        {
        }
    }
}
