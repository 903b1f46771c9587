/*
 * Emails a watchlist notification built from a WatchlistConfig schedule. The email settings taken
 * from that schedule supply the recipients, the profile name, the time zone and culture for dates,
 * and the outbound email config id. The subject joins the profile name with the start and end
 * dates, each converted to the configured zone and formatted in the configured culture. Template
 * objects get an empty Body, the subject, the CSV and PDF content, the email settings, the profile
 * name and ValraNixUri from the account service. One help-desk token from a copy of Identity is
 * applied to both service connections before their calls, and no recipients gives Success false
 * with an empty output.
 */
using System.Globalization;
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Properties;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(OutboundEmailModel))]
    public class SendWatchlistEmailTask(IEmailServiceClient emailServiceClient, IAccountService accountService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : BaseWorkflowTask(identity, tokenGenerator)
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SendWatchlistEmailTask));

        public string UnsubscribeCaption { get; set; }

        public IDictionary<string, object> TemplateObjects { get; set; }

        public string TemplateName { get; set; }

        public string[] CSVData { get; set; }

        public IEnumerable<string> EmailRecipients { get; set; }

        public WatchlistEmailConfigSchedule WatchlistConfig { get; set; }

        public string[] CSVContent { get; set; }

        public string PDFContent { get; set; }

        public string HTMLContent { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IEmailServiceClient EmailServiceClient { get; } = emailServiceClient;

        [WorkflowTaskSettings(Ignore = true)]
        public IAccountService AccountService { get; } = accountService;

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var result = new WorkflowTaskResult();

            if (string.IsNullOrWhiteSpace(TemplateName))
            {
                throw new WorkflowParameterException("Template Name is not set");
            }

            var watchlistConfig = ((WatchlistConfigModel)WatchlistConfig).EmailConfig;
            // Recipients always come from the watchlist settings and replace anything set on the
            // task.
            EmailRecipients = watchlistConfig.EmailAddressList;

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

                // Add throws ArgumentException if the caller already supplied any of these keys.
                TemplateObjects.Add("Body", "");
                var watchlistDisplayName = watchlistConfig.ProfileName ?? "";
                // For example, profile "Core" gives "Core - Watchlist notification - <start> -
                // <end>", with each date taken from FormatDateRange; a null profile name makes the
                // subject begin with " - ".
                var subject = $"{watchlistDisplayName} - Watchlist notification - {FormatDateRange(WatchlistConfig.StartDate, watchlistConfig)} - {FormatDateRange(WatchlistConfig.EndDate, watchlistConfig)}";
                TemplateObjects.Add("Subject", subject);
                TemplateObjects.Add("CSVContent", CSVContent);
                TemplateObjects.Add("PDFContent", PDFContent);
                TemplateObjects.Add("EmailConfig", watchlistConfig);
                TemplateObjects.Add("ProfileName", ((WatchlistConfigModel)WatchlistConfig).EmailConfig.ProfileName ?? "");

                var updatedIdentity = new ClaimsIdentity(Identity);
                var token = TokenGenerator.GenerateHelpDeskToken(updatedIdentity);


                AccountService.Connection.ApplyToken(token);
                ValraNixUri valraNixUri = AccountService.GetValraNixUri().Result;
                TemplateObjects.Add("ValraNixUri", valraNixUri);

                var emailMessage = new NotificationEmailModel()
                {
                    Recipients = EmailRecipients,
                    NotificationName = "watchlistNotification",
                    TemplateObjects = TemplateObjects,
                    UnsubscribeCaption = Resources.Unsubscribe_Caption + UnsubscribeCaption
                };
                EmailServiceClient.Connection.ApplyToken(token);

                // The watchlist's outbound email config id, cast to int, selects the sending
                // profile; .Result blocks until the email service answers.
                var outBoundEmail = EmailServiceClient.SendNotification(emailMessage, (int)watchlistConfig.OutboundEmailConfigId).Result;

                result = new WorkflowTaskResult() { Success = true, Output = outBoundEmail };

            }

            log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Converts a date into the watchlist's time zone and renders it in the culture named by
        /// DateStyle, with 24-hour time.
        /// </summary>
        private string FormatDateRange(DateTime dateTime, WatchlistEmailConfig watchlistEmailConfig)
        {
            // A zone matches on either Id or DisplayName; if none matches, the server's local zone
            // is used.
            var timeZone = TimeZoneInfo.GetSystemTimeZones().Where(x => x.Id == watchlistEmailConfig.TimeZone || x.DisplayName == watchlistEmailConfig.TimeZone).FirstOrDefault() ?? TimeZoneInfo.Local;
            // Convert UTC to local time
            dateTime = TimeZoneInfo.ConvertTime(dateTime, timeZone);

            // DateStyle is used as a culture name: an unknown name makes the CultureInfo
            // constructor throw CultureNotFoundException, and null throws ArgumentNullException.
            DateTimeFormatInfo dateFormat = new CultureInfo(watchlistEmailConfig.DateStyle).DateTimeFormat;
            // ToString with a format provider uses the general pattern, which is short date plus
            // long time, so this gives times such as 14:05:00 in any culture. The date part still
            // follows the culture, and changing this fresh instance affects no other code.
            dateFormat.LongTimePattern = "HH:mm:ss";
            return dateTime.ToString(dateFormat);
        }
    }
}
