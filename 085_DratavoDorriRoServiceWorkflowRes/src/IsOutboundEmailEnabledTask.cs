using System.Globalization;
using System.Security.Claims;
using log4net;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Email;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Succeeds only when outbound e-mail is enabled for GroupId.
    /// </summary>
    public class IsOutboundEmailEnabledTask : BaseWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsOutboundEmailEnabledTask));

        public IsOutboundEmailEnabledTask(IEmailServiceClient emailServiceClient, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator) 
        {
            EmailServiceClient = emailServiceClient;
        }

        [WorkflowTaskSettings(Ignore = true)]
        public IEmailServiceClient EmailServiceClient { get; set; }

        public int GroupId { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // We need to change the group id in the Identity before creating the client
            // so that the application is looking at the correct entity config.
            var newIdentity = new ClaimsIdentity(Identity);
            // Only the first GroupId claim is removed; any further ones stay on the copy next to
            // the new one.
            var existingGroupClaim = newIdentity.FindFirst("GroupId");
            if (existingGroupClaim != null)
            {
                newIdentity.RemoveClaim(existingGroupClaim);
            }
            newIdentity.AddClaim(new Claim("GroupId", GroupId.ToString(CultureInfo.InvariantCulture)));
            // Include the RequestGroupId so that clients like the connector can determine the original group request which generated this event
            newIdentity.AddClaim(new Claim("RequestGroupId", GroupId.ToString(CultureInfo.InvariantCulture)));
            string token = TokenGenerator.GenerateHelpDeskToken(newIdentity);
            EmailServiceClient.Connection.ApplyToken(token);
            // The group header is applied along with the token, both before the association is
            // fetched.
            EmailServiceClient.Connection.ApplyGroupHeader(GroupId);

            // Result blocks on the call; a null association throws at IsEnabled below.
            var emailGroupIdentifier = EmailServiceClient.GetOutboundEmailGroupAssociation(GroupId).Result;

            var result = new WorkflowTaskResult();

            if (emailGroupIdentifier.IsEnabled)
            {
                result.Success = true;
            }
            else
            {
                Log.Debug("Outbound Email Settings are disabled.  Terminating workflow.");
            }

            Log.TraceEnd();

            return result;
        }
    }
}
