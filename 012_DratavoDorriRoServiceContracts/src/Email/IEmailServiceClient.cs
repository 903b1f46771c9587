using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// REST client of the e-mail service
    /// </summary>
    [ServiceClient("email")]
    [RoutePrefix("notifications")]
    public interface IEmailServiceClient : IBasicConnection
    {
        /// <summary>
        /// Sends a notification e-mail through the given outbound e-mail configuration
        /// </summary>
        [HttpPost]
        [Route("{outboundEmailConfigId}")]
        Task<OutboundEmailModel> SendNotification([FromBody] NotificationEmailModel model, int outboundEmailConfigId);

        [HttpPost]
        [Route("group/{groupId}")]
        Task<OutboundEmailModel> SendNotificationUsingTicketGroup(int groupId, [FromBody] NotificationEmailModel model, bool isSystem);

        [HttpGet]
        [Route("group/{groupId}/outbound")]
        Task<OutboundEmailConfiguration> GetOutboundEmailGroupAssociation(int groupId);

        [HttpPost]
        [Route("inbound/start")]
        Task StartInboundListening();
    }
}
