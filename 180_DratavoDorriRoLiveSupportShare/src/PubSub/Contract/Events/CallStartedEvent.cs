namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Event that will be sent to peers when a call starts
/// </summary>
public class CallStartedEvent: BaseEvent
{
    /// <summary>
    /// Room id
    /// </summary>
    public Guid RoomId { get; set; }
    
    /// <summary>
    /// The user who initiated the event
    /// </summary>
    public Guid? RequesterId { get; set; }
}
