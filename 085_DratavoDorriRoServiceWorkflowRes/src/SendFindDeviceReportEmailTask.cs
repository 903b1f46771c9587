/*
 * Builds and sends a find-device notification email for one profile and risk type, then records
 * the send in the find-device email history. Execute blocks on SendEmailAsync, which checks the
 * template name and recipients, fills TemplateObjects from the device state summary and config,
 * fetches a URI from the account service, and sends through the configured outbound email. Each
 * service client gets a fresh system-admin token applied just before its call. Missing recipients,
 * a missing outbound email, or a failure while sending or logging all yield a result with Success
 * false and empty output.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Properties;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Service.Contracts.Account;
using System.Linq;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(OutboundEmailModel))]
    public class SendFindDeviceReportEmailTask : BaseWorkflowTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SendFindDeviceReportEmailTask));

        public SendFindDeviceReportEmailTask(IEmailServiceClient emailServiceClient, IFindDeviceClient findDeviceClient, IAccountService accountService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            EmailServiceClient = emailServiceClient;
            AccountService = accountService;
            FindDeviceClient = findDeviceClient;
        }

        public string UnsubscribeCaption { get; set; }

        public IDictionary<string, object> TemplateObjects { get; set; }

        public string TemplateName { get; set; }

        public FindDeviceConfigModel FindDeviceConfig { get; set; }

        public DeviceStateSummary ReportData { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        private IEmailServiceClient EmailServiceClient { get; }

        [WorkflowTaskSettings(Ignore = true)]
        private IFindDeviceClient FindDeviceClient { get; }

        [WorkflowTaskSettings(Ignore = true)]
        private IAccountService AccountService { get; }

        public override IWorkflowTaskResult Execute()
        {
            Logger.TraceBegin();
            try
            {
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException, so failures that happen before the try block in
                // SendEmailAsync, such as a missing template name or an unsupported risk type,
                // reach the caller unwrapped.
                return SendEmailAsync().GetAwaiter().GetResult();
            }
            finally
            {
                Logger.TraceEnd();
            }
        }

        private async Task<IWorkflowTaskResult> SendEmailAsync()
        {
            if (string.IsNullOrWhiteSpace(TemplateName))
            {
                throw new WorkflowParameterException("Template Name is not set");
            }
            var emailConfig = FindDeviceConfig.EmailConfig;
            // Without recipients the task returns an unsuccessful result before any template keys
            // are added or any service is called.
            if (emailConfig.SendTo.IsNullOrEmpty())
            {
                Logger.ErrorFormat("SendTo information not available for profile id {0}", FindDeviceConfig.ProfileId);
                return CreateTaskResult(false, string.Empty);
            }
           
            Logger.DebugFormat("Sending '{0}' notification", TemplateName ?? "null");
            TemplateObjects ??= new Dictionary<string, object>();
            // Template keys are added with Add, so a caller-supplied TemplateObjects that already
            // holds any of these keys, or ValraNixUri, throws.
            AddTemplateObjects(ReportData, FindDeviceConfig);
            AccountService.Connection.ApplyToken(CreateAdminToken());
            
            var valraNixUri = await AccountService.GetValraNixUri();
            TemplateObjects.Add("ValraNixUri", valraNixUri);
            var model = new NotificationEmailModel
            {
                Recipients = emailConfig.SendTo,
                NotificationName = "findDeviceNotification",
                TemplateObjects = TemplateObjects,
                UnsubscribeCaption = string.Concat(Resources.Unsubscribe_Caption, UnsubscribeCaption)
            };
            // This check comes after TemplateObjects has been filled and the URI fetched, so on
            // this path the caller's dictionary still ends up holding the added keys.
            if (emailConfig.OutboundEmail == null)
            {
                Logger.ErrorFormat("OutboundEmail is not available for profile id {0}", FindDeviceConfig.ProfileId);
                return CreateTaskResult(false, string.Empty);
            }
            try
            {
                EmailServiceClient.Connection.ApplyToken(CreateAdminToken());
                // The history entry is logged only after the send returns, so a failed send leaves
                // no history record; the returned send status becomes the task output.
                var outboundEmailStatus = await EmailServiceClient.SendNotification(model, (int)emailConfig.OutboundEmail);
                FindDeviceClient.Connection.ApplyToken(CreateAdminToken());
                await FindDeviceClient.LogEmailHistory(FindDeviceConfig.ProfileId, (int)FindDeviceConfig.RiskType, DateTime.UtcNow);
                return CreateTaskResult(true, outboundEmailStatus);
            }
            catch (Exception ex)
            {
                // Any failure from sending or from history logging is logged and turned into an
                // unsuccessful result rather than rethrown, so a send that succeeded but whose
                // history logging failed also reports false.
                Logger.Error(ex);
                return CreateTaskResult(false, string.Empty);
            }
        }

        /// <summary>
        /// The token has only system-admin and service claims and no user id claim; it is created
        /// once per client call, so each connection gets its own token.
        /// </summary>
        private string CreateAdminToken()
        {
            return TokenGenerator.GenerateHelpDeskToken(Identity,
                   new Claim("SystemAdmin", "true"),
                   new Claim("Service", "System"));
        }

        private static WorkflowTaskResult CreateTaskResult(bool success, object result) => new()
        {
            Success = success,
            Output = result,
        };

        /// <summary>
        /// Picks the largest whole unit and truncates: 1,209,600,000 ms is 14 days and gives "2
        /// weeks", while 90,000 ms gives "1 minute". Anything under a minute, including negative
        /// values, falls through to raw milliseconds such as "500 ms". Only counts above one get a
        /// plural s.
        /// </summary>
        private static string ConvertTimeDifference(int ms) => TimeSpan.FromMilliseconds(ms) switch
        {
            { TotalDays: >= 7 } ts => $"{(int)(ts.TotalDays / 7)} week{((int)(ts.TotalDays / 7) > 1 ? "s" : "")}",
            { TotalDays: >= 1 } ts => $"{(int)(ts.TotalDays)} day{((int)ts.TotalDays > 1 ? "s" : "")}",
            { TotalHours: >= 1 } ts => $"{(int)(ts.TotalHours)} hour{((int)ts.TotalHours > 1 ? "s" : "")}",
            { TotalMinutes: >= 1 } ts => $"{(int)(ts.TotalMinutes)} minute{((int)ts.TotalMinutes > 1 ? "s" : "")}",
            _ => $"{ms} ms"
        };

        /// <summary>
        /// Both switches run before any Add, so a risk type other than Risky or Lost throws
        /// ArgumentOutOfRangeException without touching TemplateObjects.
        /// </summary>
        private void AddTemplateObjects(DeviceStateSummary deviceStateSummary, FindDeviceConfigModel findDeviceConfig)
        {
            // The entered count sums transitions into the chosen state and the exited count sums
            // transitions out of it; for example, Risky with NormalToAtRisk 3 and LostToAtRisk 1
            // gives an entered count of 4.
            var enteredCount = ((RiskType)findDeviceConfig.RiskType) switch
            {
                RiskType.Risky => deviceStateSummary.NormalToAtRisk + deviceStateSummary.LostToAtRisk,
                RiskType.Lost => deviceStateSummary.NormalToLost + deviceStateSummary.AtRiskToLost,
                _ => throw new ArgumentOutOfRangeException(nameof(findDeviceConfig), findDeviceConfig.RiskType, null),
            };
            var exitedCount = ((RiskType)findDeviceConfig.RiskType) switch
            {
                RiskType.Risky => deviceStateSummary.AtRiskToNormal + deviceStateSummary.AtRiskToLost,
                RiskType.Lost => deviceStateSummary.LostToNormal + deviceStateSummary.LostToAtRisk,
                _ => throw new ArgumentOutOfRangeException(nameof(findDeviceConfig), findDeviceConfig.RiskType, null),
            };

            TemplateObjects.Add("Body", string.Empty);
            TemplateObjects.Add("Subject", findDeviceConfig.EmailConfig.EmailSubject);
            TemplateObjects.Add("ProfileName", findDeviceConfig.ProfileName);
            // This label and the trigger values follow the same Risky-or-else choice, and because
            // the switches above already rejected other values, else here means Lost.
            TemplateObjects.Add("RiskType", ((RiskType)findDeviceConfig.RiskType) == RiskType.Risky ? "At Risk" : "Lost");
            TemplateObjects.Add("Frequency", ConvertTimeDifference(findDeviceConfig.EmailFrequency));
            TemplateObjects.Add("EnteredCount", enteredCount.ToString());
            TemplateObjects.Add("ExitedCount", exitedCount.ToString());
            TemplateObjects.Add("OnEnterTrigger", ((RiskType)findDeviceConfig.RiskType) == RiskType.Risky ? findDeviceConfig.AtRiskOnEnterTrigger : findDeviceConfig.LostOnEnterTrigger);
            TemplateObjects.Add("OnExitTrigger", ((RiskType)findDeviceConfig.RiskType) == RiskType.Risky ? findDeviceConfig.AtRiskOnExitTrigger : findDeviceConfig.LostOnExitTrigger);
            TemplateObjects.Add("NormalCount", deviceStateSummary.NormalDeviceCount.ToString());
            TemplateObjects.Add("AtRiskCount", deviceStateSummary.AtRiskDeviceCount.ToString());
            TemplateObjects.Add("LostCount", deviceStateSummary.LostDeviceCount.ToString());
        }
    }
}
