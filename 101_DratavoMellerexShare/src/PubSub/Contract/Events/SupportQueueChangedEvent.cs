/*
 * Event giving a support queue id and its new status, which may be null.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class SupportQueueChangedEvent : BaseEvent
{
    public int QueueId { get; set; }

    public SupportRequestQueueStatus? NewStatus { get; set; }
}
