using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Tells a server that device connections are being rebalanced.
    /// </summary>
    public class ServerConnectionRebalanceMsg : Message
    {
        public ServerConnectionRebalanceMsg()
            : base((int)MessageType.ServerConnectionRebalance)
        {
        }
    }
}
