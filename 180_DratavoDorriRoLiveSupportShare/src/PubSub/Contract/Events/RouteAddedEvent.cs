namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Route added event
/// </summary>
public class RouteAddedEvent: BaseEvent
{
    /// <summary>
    /// Room id
    /// </summary>
    public string Sid { get; set; }
    
    /// <summary>
    /// Server id
    /// </summary>
    public Guid Pid { get; set; }
    
    /// <summary>
    /// Connection id
    /// </summary>
    public Guid Cid { get; set; }
}
