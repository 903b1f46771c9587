using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Represents a task that validates if the operation of the message matches or not.
    /// </summary>
    public class IsOperationMessageTask : IWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsOperationMessageTask));

        /// <summary>
        /// The message content comes from the constructor and is excluded from settings, so only
        /// Operation is configured per step.
        /// </summary>
        public IsOperationMessageTask(OperationMessageContent<JObject> messageContent)
        {
            this.MessageContent = messageContent;
        }

        /// <summary>
        /// Gets or sets the REST operation.
        /// </summary>
        public ResourceOperation Operation { get; set; }

        /// <summary>
        /// Gets or sets the message content of the observed event.
        /// </summary>        
        [WorkflowTaskSettings(Ignore = true)]
        public OperationMessageContent<JObject> MessageContent { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>Result of workflow task (<see cref="IWorkflowTaskResult" />).</returns>
        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            var result = new WorkflowTaskResult();

            // MessageContent is not null-checked; a null message throws here.
            if (MessageContent.Operation == Operation)
            {
                result.Success = true;
            }
            else
            {
                Log.DebugFormat("Message Operation does not match.  Expected: {0} Actual: {1}", Operation, MessageContent.Operation);
            }

            Log.TraceEnd();

            return result;
        }
    }
}
