namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Participant joined call event
/// </summary>
public class CallParticipantJoinedEvent: BaseEvent
{
    /// <summary>
    /// Call's UUID that issued by api
    /// </summary>
    public Guid CallId { get; set; }
    
    /// <summary>
    /// Internal connection id that identifies the user
    /// </summary>
    public Guid ConnectionId { get; set; }
}
