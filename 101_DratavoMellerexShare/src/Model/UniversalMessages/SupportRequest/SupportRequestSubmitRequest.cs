/*
 * Submits a new support request of the given type into the queue identified by QueueId.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestSubmitRequest: MellerexMessage
    {
        public SupportRequestType Type { get; set; }
        public int QueueId { get; set; }
    }
}
