namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when chat configurations are updated
    /// </summary>
    public class ChatConfigurationChangedEvent : BaseEvent
    {
        /// <summary>
        /// To indicate whether adhoc chatting is enabled.
        /// </summary>
        public bool IsAdhocEnabled { get; set; }

        /// <summary>
        /// To indicate whether the support request is enabled
        /// </summary>
        public bool IsSupportRequestEnabled { get; set; }
    }
}
