namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.Profiles;

/// <summary>
/// Raise a profile changed event: like shortened name of room changed or logo changed or default url changed
/// </summary>
public class ProfileUpdatedEvent : BaseEvent
{
    /// <summary>
    /// Profile's Id
    /// </summary>
    public Guid  Id { get; set; }
    
    /// <summary>
    /// Profile's name
    /// </summary>
    public string Name { get; set; }
}
