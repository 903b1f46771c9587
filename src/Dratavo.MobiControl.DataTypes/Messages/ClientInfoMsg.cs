using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Information a client gives about itself.
    /// </summary>
    public class ClientInfoMsg : Message
    {
        public ClientInfoMsg()
            : base((int)MessageType.ClientInfo)
        {
        }
    }
}
