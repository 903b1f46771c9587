namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that published when room participants removed
    /// </summary>
    public class RoomParticipantsRemovedEvent : BaseEvent
    {
        /// <summary>
        /// Room id
        /// </summary>
        public Guid RoomId { get; set; }
        
        /// <summary>
        /// List of participant Ids
        /// </summary>
        public IList<Guid> Participants { get; set; }
        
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
