using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Event sent to all users which are support team members when a support queue changes its status
/// </summary>
public class SupportQueueChangedEvent: BaseEvent
{
    /// <summary>
    /// Support queue with changed status
    /// </summary>
    public int QueueId { get; set; }
    
    /// <summary>
    /// New support queue status
    /// </summary>
    public SupportRequestQueueStatus? NewStatus { get; set; }
}
