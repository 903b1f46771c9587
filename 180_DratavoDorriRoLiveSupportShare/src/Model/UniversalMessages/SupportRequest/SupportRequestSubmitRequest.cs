/*
 * Message body that names a support request type and the integer id of a queue.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestSubmitRequest : MellerexMessage
{
    public SupportRequestType Type { get; set; }

    public int QueueId { get; set; }
}
