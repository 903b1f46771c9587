/*
 * Builds a plain-text summary of a finished scheduled report run and returns it as the task
 * output, always with Success true. It writes a fixed first line, then counts for the CSV files,
 * the PDF content length, and the sent email's subject and attachment count. Numbers are formatted
 * with the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Email;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(string))]
    public class CreateReportSummaryTask : BaseWorkflowTask
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CreateReportSummaryTask));

        public CreateReportSummaryTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
        }

        public string[] CSVContent { get; set; }

        public String PDFContent { get; set; }

        public OutboundEmailModel SentEmail { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            logger.TraceBegin();
            var result = new WorkflowTaskResult();
            var message = new StringBuilder();

            message.AppendLine("scheduled_reports_lastrunresult_success");
            // A null CSV array counts as 0 and a null or empty PDF string as length 0. For
            // example, two CSV strings and a 1500-character PDF give CSV Count 2 and PDF Length
            // 1500.
            message.Append(CultureInfo.InvariantCulture, $"CSV Count {CSVContent?.Length ?? 0}").AppendLine();
            message.Append(CultureInfo.InvariantCulture, $"PDF Length {(PDFContent.IsNullOrEmpty() ? 0 : PDFContent.Length)}").AppendLine();
            // SentEmail has no null fallback, so it must be set before Execute runs or a
            // NullReferenceException escapes.
            message.Append(CultureInfo.InvariantCulture, $"Sent Email {SentEmail.Subject}").AppendLine();
            message.Append(CultureInfo.InvariantCulture, $"Sent Email Attachment Count {SentEmail.StaticAttachments.Count()}").AppendLine();

            result.Output = message.ToString();
            result.Success = true;

            logger.TraceEnd();
            return result;
        }
    }
}
