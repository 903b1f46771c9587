namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The pulse a peer sends to keep an idle link alive; it carries nothing and needs no answer.
    /// </summary>
    public class CommPulseMsg : Message
    {
        public const int MessageTypeId = 253;

        public CommPulseMsg()
            : base(MessageTypeId)
        {
        }
    }
}
