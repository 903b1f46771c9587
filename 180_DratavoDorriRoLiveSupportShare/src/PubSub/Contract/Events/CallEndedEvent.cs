namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Event that triggered when call ended
    /// </summary>
    public class CallEndedEvent: BaseEvent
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
        /// Length of the call in whole seconds. A long holds any realistic duration without
        /// overflow.
        /// </summary>
        public long DurationSec { get; set; }
    }
}
