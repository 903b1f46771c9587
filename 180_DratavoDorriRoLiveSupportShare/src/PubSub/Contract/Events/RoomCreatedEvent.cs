using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Message that will be published when room created
    /// </summary>
    public class RoomCreatedEvent : BaseEvent
    {
        /// <summary>
        /// Room id
        /// </summary>
        public Guid RoomId { get; set; }
        
        /// <summary>
        /// The user who initiated the event
        /// </summary>
        public Guid OwnerId { get; set; }

        /// <summary>
        /// List of participants
        /// </summary>
        public IEnumerable<RoomParticipant> Participants { get; set; }
        
        /// <summary>
        /// Room settings sent along with the creation event, so receivers need no separate lookup.
        /// Participants in this event serialize their UserId under the JSON name "id".
        /// </summary>
        public RoomConfigurations Configurations { get; set; }
    }

    /// <summary>
    /// Participant properties
    /// </summary>
    public class RoomParticipant
    {
        /// <summary>
        /// User Id
        /// </summary>
        [JsonPropertyName("id")]
        public Guid UserId { get; set; }
    }
}
