namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Event that triggered when call missed
    /// </summary>
    public class CallMissedEvent: BaseEvent
    {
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
