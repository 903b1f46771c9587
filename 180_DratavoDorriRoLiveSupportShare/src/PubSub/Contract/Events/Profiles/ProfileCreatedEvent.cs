namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.Profiles;

/// <summary>
/// Raise a profile created event
/// </summary>
public class ProfileCreatedEvent : BaseEvent
{
    /// <summary>
    /// Profile's Id
    /// </summary>
    public Guid  Id { get; set; }
    
    /// <summary>
    /// Profile's name
    /// </summary>
    public string  Name { get; set; }
}
