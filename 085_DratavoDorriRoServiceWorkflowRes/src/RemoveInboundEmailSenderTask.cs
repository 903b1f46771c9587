/*
 * Removes the inbound email's sender from a recipient list, ignoring case, and returns the
 * remaining addresses as Output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(IEnumerable<string>))]
    public class RemoveInboundEmailSenderTask : IWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoveInboundEmailSenderTask));

        public RemoveInboundEmailSenderTask()
        {
        }

        public IEnumerable<string> EmailRecipients { get; set; }

        public string SenderEmail { get; set; }

        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // The sender must be given, and a null or empty value throws before any filtering.
            if (string.IsNullOrEmpty(SenderEmail))
            {
                throw new WorkflowParameterException("Sender email is missing");
            }

            IWorkflowTaskResult result = new WorkflowTaskResult() { Success = false };

            // A null or empty list is passed through unchanged as Output, but Success stays false.
            if (EmailRecipients.IsNullOrEmpty())
            {
                // no op
                result.Output = EmailRecipients;
            }
            else
            {
                EmailRecipients = EmailRecipients.Where(x => !string.Equals(x, SenderEmail, StringComparison.OrdinalIgnoreCase)).ToList();
                result.Success = true;
                result.Output = EmailRecipients;
            }

            Log.TraceEnd();

            return result;
        }
    }
}
