namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when room transfer requested by participant
    /// </summary>
    public class RoomTransferredEvent : BaseEvent
    {
        /// <summary>
        /// Room id
        /// </summary>
        public Guid RoomId { get; set; }
        
        /// <summary>
        /// The user who initiated the event
        /// </summary>
        public Guid? RequesterId { get; set; }
        
        /// <summary>
        /// The target user who will be added to the room 
        /// </summary>
        public Guid? TargetId {get; set; }
    }
}
