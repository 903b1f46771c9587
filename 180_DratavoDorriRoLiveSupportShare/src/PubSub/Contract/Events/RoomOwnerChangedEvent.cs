namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Event that will be raised to update room owner 
    /// </summary>
    public class RoomOwnerChangedEvent : BaseEvent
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
        /// The user who initiated the event
        /// </summary>
        public Guid? RequesterId { get; set; }
    }
}
