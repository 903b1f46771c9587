namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when a connection joins to the MQTT network
    /// </summary>
    public class UserOnlineStatusEvent : BaseEvent
    {
        /// <summary>
        /// User Id
        /// </summary>
        public Guid UserId { get; set; }
        
        /// <summary>
        /// True for become online, false for disconnect
        /// </summary>
        public bool IsOnline { get; set; }
    }
}
