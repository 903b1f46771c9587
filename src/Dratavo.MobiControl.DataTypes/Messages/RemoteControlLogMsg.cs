using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A log entry of a remote control session.
    /// </summary>
    public class RemoteControlLogMsg : Message
    {
        public RemoteControlLogMsg()
            : base((int)MessageType.RemoteControlLog)
        {
        }
    }
}
