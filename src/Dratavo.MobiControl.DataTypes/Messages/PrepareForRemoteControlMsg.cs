using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Asks a device to get ready for remote control.
    /// </summary>
    public class PrepareForRemoteControlMsg : Message
    {
        public PrepareForRemoteControlMsg()
            : base((int)MessageType.PrepareForRemoteControl)
        {
        }
    }
}
