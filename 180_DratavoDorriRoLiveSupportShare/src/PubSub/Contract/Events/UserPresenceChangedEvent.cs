using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Event that will be raised to as user presence state change
/// </summary>
public class UserPresenceChangedEvent: BaseEvent
{
    /// <summary>
    /// List of presence states
    /// </summary>
    public IEnumerable<PresenceData> States { get; set; }
}
