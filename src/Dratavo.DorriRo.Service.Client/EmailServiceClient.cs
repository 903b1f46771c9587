using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Contracts.Email;

namespace Dratavo.DorriRo.Service.Client
{
    public class EmailServiceClient : RestApiServiceClient<IEmailServiceClient>, IEmailServiceClient
    {
        public EmailServiceClient(IRestApiConfig restApiConfig) : base(restApiConfig)
        {
        }

        public Task<OutboundEmailModel> SendNotification(NotificationEmailModel model, int outboundEmailConfigId) => Client.SendNotification(model, outboundEmailConfigId);

        public Task<OutboundEmailModel> SendNotificationUsingTicketGroup(int groupId, NotificationEmailModel model, bool isSystem) => Client.SendNotificationUsingTicketGroup(groupId, model, isSystem);

        public Task<OutboundEmailConfiguration> GetOutboundEmailGroupAssociation(int groupId) => Client.GetOutboundEmailGroupAssociation(groupId);

        public Task StartInboundListening() => Client.StartInboundListening();
    }
}
