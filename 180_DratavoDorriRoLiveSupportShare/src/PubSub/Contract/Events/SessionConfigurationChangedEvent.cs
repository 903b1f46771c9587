namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when session configuration updated 
    /// </summary>
    public class SessionConfigurationChangedEvent : BaseEvent
    {
    }
}
