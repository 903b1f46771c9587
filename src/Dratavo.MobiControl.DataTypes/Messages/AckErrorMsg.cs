using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Tells the peer that a message it sent was refused.
    /// </summary>
    public class AckErrorMsg : Message
    {
        public AckErrorMsg()
            : base((int)MessageType.AckError)
        {
        }
    }
}
