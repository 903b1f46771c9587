namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when user preference is updated
    /// </summary>
    public class UserPreferenceChangedEvent : BaseEvent
    {
        /// <summary>
        /// Id of the user
        /// </summary>
        public Guid UserId { get; set; }
        
        /// <summary>
        /// To indicate whether remove RC session when browser closes
        /// </summary>
        public bool RemoveRcSessionOnBrowserClosure { get; set; }

        /// <summary>
        /// To indicate whether mute support request notification
        /// </summary>
        public bool MuteSupportRequestNotifications { get; set; }

        /// <summary>
        /// To indicate whether to move support request between queues automatically
        /// </summary>
        public bool SupportRequestDynamicUpdate { get; set; }
    }
}
