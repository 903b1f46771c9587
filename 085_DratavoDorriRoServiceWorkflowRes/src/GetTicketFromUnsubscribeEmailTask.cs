/*
 * Pulls a ticket ID out of an inbound email's subject line. When the subject starts with the
 * unsubscribe caption resource, compared case-insensitively, the rest of the subject becomes the
 * string output and the task succeeds. Otherwise the output stays null and the task fails. A
 * missing message throws a parameter exception instead of returning a failed result.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Properties;

using System;

using Resource = Dratavo.DorriRo.Service.Workflow.RestApi.Properties.Resources;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(string))]
    public class GetTicketFromUnsubscribeEmailTask : IWorkflowTask
    {
        /// <summary>
        /// Field representing logging object.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GetTicketFromUnsubscribeEmailTask));

        public GetTicketFromUnsubscribeEmailTask()
        {
        }

        /// <summary>
        /// Gets or sets the MessageContent.
        /// </summary>
        public InboundEmailModel MessageContent { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns> Result of workflow task (<see cref="IWorkflowTaskResult"/>). </returns>
        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            if (this.MessageContent == null)
            {
                throw new WorkflowParameterException("Message Content is a required parameter for this task");
            }

            string ticketId = null;

            // A null subject is checked first, so StartsWith is never called on null.
            if (this.MessageContent.Subject != null
                && this.MessageContent.Subject.StartsWith(
                    Resource.Unsubscribe_Caption,
                    StringComparison
                        .OrdinalIgnoreCase))
            {
                // With a caption of length n, Substring(n) keeps everything after it unchanged,
                // including any leading spaces; nothing is trimmed or validated as an ID.
                ticketId = this.MessageContent.Subject.Substring(
                    Resource.Unsubscribe_Caption.Length);
            }

            var result = new WorkflowTaskResult();
            
            // A subject equal to just the caption yields an empty string, which counts as failure
            // just like a non-matching subject.
            result.Success = !string.IsNullOrEmpty(ticketId);

            result.Output = ticketId;

            Log.TraceEnd();

            return result;
        }
    }
}
