using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A scanner management message.
    /// </summary>
    public class HoneywellRmlMsg : Message
    {
        public HoneywellRmlMsg()
            : base((int)MessageType.HoneywellRml)
        {
        }
    }
}
