/*
 * Sends one templated notification email for a ticket group. It first checks that a template name
 * is set, then copies the caller's identity, sets its group claims to GroupId, and makes a
 * help-desk token from it. That token is applied to the account service connection, which supplies
 * a ValraNixUri value for the template objects. The same token is then applied to the email
 * service, which sends the message and returns the outbound email as the task output. With no
 * recipients nothing is sent, and the result reports failure with an empty string output.
 */
using System.Globalization;
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Properties;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(OutboundEmailModel))]
    public class SendNotificationEmailTask(IEmailServiceClient emailServiceClient, IAccountService accountService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : BaseWorkflowTask(identity, tokenGenerator)
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SendNotificationEmailTask));

        public string UnsubscribeCaption { get; set; }

        public IDictionary<string, object> TemplateObjects { get; set; }

        public string TemplateName { get; set; }

        public IEnumerable<string> EmailRecipients { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IEmailServiceClient EmailServiceClient { get; set; } = emailServiceClient;

        [WorkflowTaskSettings(Ignore = true)]
        public IAccountService AccountService { get; set; } = accountService;

        public int GroupId { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var result = new WorkflowTaskResult();

            // A missing template name throws instead of returning a failed result.
            if (string.IsNullOrWhiteSpace(TemplateName))
            {
                throw new WorkflowParameterException("Template Name is not set");
            }

            // A null or empty recipient list calls no service and gives Success false.
            if (EmailRecipients.IsNullOrEmpty())
            {
                result = new WorkflowTaskResult
                {
                    Success = false,
                    Output = string.Empty
                };
            }
            else
            {
                log.DebugFormat("Sending '{0}' notification", TemplateName ?? "[null");
                if (TemplateObjects == null)
                {
                    TemplateObjects = new Dictionary<string, object>();
                }

                // Working on a copy keeps the task's own Identity unchanged while its group claims
                // are swapped below.
                var updatedIdentity = new ClaimsIdentity(Identity);
                // Only the first GroupId claim is removed, so the token carries the task's GroupId
                // in place of the one the caller had.
                var groupIdClaim = updatedIdentity.FindFirst("GroupId");
                if (groupIdClaim != null)
                {
                    updatedIdentity.RemoveClaim(groupIdClaim);
                }

                // Invariant culture keeps the claim a plain digit string, so 1234 becomes "1234"
                // with no group separator; an unset GroupId gives "0".
                updatedIdentity.AddClaim(new Claim("GroupId", GroupId.ToString(CultureInfo.InvariantCulture)));
                updatedIdentity.AddClaim(new Claim("RequestGroupId", GroupId.ToString(CultureInfo.InvariantCulture)));
                var token = TokenGenerator.GenerateHelpDeskToken(updatedIdentity);

                // The token must be applied before GetValraNixUri runs; .Result blocks, and a
                // failed call surfaces as an AggregateException.
                AccountService.Connection.ApplyToken(token);
                ValraNixUri valraNixUri = AccountService.GetValraNixUri().Result;
                // Add throws if the caller already supplied a "ValraNixUri" entry in
                // TemplateObjects.
                TemplateObjects.Add("ValraNixUri", valraNixUri);

                var emailMessage = new NotificationEmailModel()
                {
                    Recipients = EmailRecipients,
                    NotificationName = TemplateName,
                    TemplateObjects = TemplateObjects,
                    UnsubscribeCaption = Resources.Unsubscribe_Caption + UnsubscribeCaption
                };
                EmailServiceClient.Connection.ApplyToken(token);
                // The email connection gets the same token before the send, which is tied to
                // GroupId and also blocks on .Result.
                var outBoundEmail = EmailServiceClient.SendNotificationUsingTicketGroup(GroupId, emailMessage, false).Result;
                result = new WorkflowTaskResult() { Success = true, Output = outBoundEmail };
            }

            log.TraceEnd();
            return result;
        }
    }
}
