namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when a new participant joined
    /// </summary>
    public class RoomParticipantAddedEvent : BaseEvent
    {
        /// <summary>
        /// Room id
        /// </summary>
        public Guid RoomId { get; set; }
        
        /// <summary>
        /// List of participants
        /// </summary>
        public IEnumerable<RoomParticipant> Participants { get; set; }

        /// <summary>
        /// The user who initiated the event
        /// </summary>
        public Guid? RequesterId { get; set; }
        
        /// <summary>
        /// Indicates if the event is for transfer call
        /// </summary>
        public bool? IsTransfer { get; set; }
    }
}
