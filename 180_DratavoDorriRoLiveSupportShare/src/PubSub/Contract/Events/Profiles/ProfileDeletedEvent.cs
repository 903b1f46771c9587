namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.Profiles;

/// <summary>
/// Raise a profile deleted event
/// </summary>
public class ProfileDeletedEvent : BaseEvent
{
    /// <summary>
    /// Profile's Id
    /// </summary>
    public Guid  Id { get; set; }
}
