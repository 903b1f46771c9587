namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when participant's call status changed
    /// </summary>
    public class UserCallStatusEvent : BaseEvent
    {
        /// <summary>
        /// User Id
        /// </summary>
        public Guid UserId { get; set; }
        
        /// <summary>
        /// Room id
        /// </summary>
        public Guid RoomId { get; set; }
        
        /// <summary>
        /// Call status of the user
        /// </summary>
        public UserCallStatus CallStatus { get; set; }
    }
}
