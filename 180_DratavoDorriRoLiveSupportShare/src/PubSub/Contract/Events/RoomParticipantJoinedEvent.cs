using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Participant joined room event
    /// </summary>
    public class RoomParticipantJoinedEvent : BaseEvent
    {
        /// <summary>
        /// Room id
        /// </summary>
        public Guid RoomId { get; set; }
        
        /// <summary>
        /// User Id
        /// </summary>
        public Guid UserId { get; set; }
        
        /// <summary>
        /// Internal connection id that identifies the user 
        /// </summary>
        public Guid? ConnectionId { get; set; }
        
        /// <summary>
        /// Configurations about the room
        /// </summary>
        public RoomConfigurations Configurations { get; set; }
    }
}
