using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Tells that a rule changed.
    /// </summary>
    public class RuleChangedNotifyMsg : Message
    {
        public RuleChangedNotifyMsg()
            : base((int)MessageType.RuleChangedNotify)
        {
        }
    }
}
