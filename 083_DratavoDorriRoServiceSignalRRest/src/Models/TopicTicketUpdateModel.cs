using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Models
{
    public class TopicTicketUpdateModel
    {
        /// <summary>
        /// ID of the ticket that is updated.
        /// </summary>
        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }

        /// <summary>
        /// GroupId for permissions. Will be used for subscribing to the topic
        /// </summary>
        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }
        
        /// <summary>
        /// Public Id of the user that did the update. Won't receive the same update.
        /// </summary>
        [DataMember(Name = "userInfoPublicId")]
        public Guid UserInfoPublicId { get; set; }
        
        /// <summary>
        /// Time of the update was done.
        /// </summary>

        [DataMember(Name = "updateDate")]
        public DateTime UpdateDate { get; set; }
    }
}
