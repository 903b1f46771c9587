/*
 * Emails a scheduled report. Recipients and the sender profile come from the schedule's definition
 * rather than from the task's own EmailRecipients. The report, the schedule, the body, the subject
 * and the CSV and PDF content are packed into the template objects. The sender value must parse as
 * an integer, and this is checked before recipients, so a bad value throws even when there is no
 * one to mail. A help-desk token carrying the schedule creator's UserId claim goes to the account
 * service, which supplies ValraNixUri, and then to the email service, which sends the fixed
 * "reportNotification" notification; TemplateName is only checked and logged.
 */
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Properties;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(OutboundEmailModel))]
    public class SendOIReportEmailTask : BaseWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SendOIReportEmailTask));

        public SendOIReportEmailTask(IEmailServiceClient emailServiceClient, IAccountService accountService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            EmailServiceClient = emailServiceClient;
            AccountService = accountService;
        }

        public string UnsubscribeCaption { get; set; }

        public IDictionary<string, object> TemplateObjects { get; set; }

        public string TemplateName { get; set; }

        public string[] CSVData { get; set; }

        public IEnumerable<string> EmailRecipients { get; set; }

        public ReportSchedule ReportSchedule { get; set; }

        public string[] CSVContent { get; set; }

        public string PDFContent { get; set; }

        public string HTMLContent { get; set; }

        public string ReportData { get; set; }

        public Report Report { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IEmailServiceClient EmailServiceClient { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IAccountService AccountService { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var result = new WorkflowTaskResult();

            if (string.IsNullOrWhiteSpace(TemplateName))
            {
                throw new WorkflowParameterException("Template Name is not set");
            }

            var reportScheduleDefinition = ReportSchedule.Definition;
            // Any recipients set on the task are replaced by the schedule's emailTo list; a null
            // list becomes empty and leads to the failed result below.
            EmailRecipients = new List<string>();
            string[] emailToKeys = reportScheduleDefinition.emailTo;

            (EmailRecipients as List<string>).AddRange(emailToKeys ?? Array.Empty<string>());
            string emailProfileId = reportScheduleDefinition.emailFrom.ToString();
            int emailProfileValue = -1;

            string bodyCotent = reportScheduleDefinition.body?.ToString() ?? string.Empty;

            // Turns plain-text line breaks into HTML breaks and writes the text back into the
            // definition, so "Hi\nThanks" becomes "Hi<br />Thanks"; a "\r" before a "\n" stays in
            // place.
            if (!string.IsNullOrEmpty(bodyCotent))
            {
                reportScheduleDefinition.body = bodyCotent.Replace("\n", "<br />", StringComparison.Ordinal);
            }

            // For example "12" gives profile 12, while "abc" or an empty string throws
            // InvalidDataException.
            if (!Int32.TryParse(emailProfileId, out emailProfileValue))
            {
                throw new InvalidDataException("report emailFrom is not an integer id");
            }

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

                // Each Add throws ArgumentException if the caller's TemplateObjects already hold
                // that key; Body here is the text with line breaks already converted.
                TemplateObjects.Add("Body", reportScheduleDefinition.body == null ? string.Empty : reportScheduleDefinition.body.ToString());
                TemplateObjects.Add("Subject", reportScheduleDefinition.subject == null ? string.Empty : reportScheduleDefinition.subject.ToString());
                TemplateObjects.Add("CSVContent", CSVContent);
                TemplateObjects.Add("PDFContent", PDFContent);
                TemplateObjects.Add("Report", Report);
                TemplateObjects.Add("ReportSchedule", ReportSchedule);
                var updatedIdentity = new ClaimsIdentity(Identity);

                // The token is built from a copy of Identity plus a UserId claim for the
                // schedule's creator, so the account and email calls below run for that user.
                string token = TokenGenerator.GenerateHelpDeskToken(updatedIdentity, new Claim("UserId", ReportSchedule.CreatedBy.ToString()));

                AccountService.Connection.ApplyToken(token);
                ValraNixUri valraNixUri = AccountService.GetValraNixUri().Result;
                TemplateObjects.Add("ValraNixUri", valraNixUri);

                var emailMessage = new NotificationEmailModel()
                {
                    Recipients = EmailRecipients,
                    NotificationName = "reportNotification",
                    TemplateObjects = TemplateObjects,
                    UnsubscribeCaption = Resources.Unsubscribe_Caption + UnsubscribeCaption
                };
                EmailServiceClient.Connection.ApplyToken(token);
                // Sends with the parsed profile number rather than a ticket group; .Result blocks
                // and wraps a failure in an AggregateException.
                var outBoundEmail = EmailServiceClient.SendNotification(emailMessage, emailProfileValue).Result;
                result = new WorkflowTaskResult() { Success = true, Output = outBoundEmail };
            }

            log.TraceEnd();
            return result;
        }
    }
}
