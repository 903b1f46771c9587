using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Event sent to the requester when a new support request is created
/// </summary>
public class SupportRequestChangedEvent: BaseEvent
{
    /// <summary>
    /// The support request object
    /// </summary>
    public SupportRequest SupportRequest { get; set; }
}
