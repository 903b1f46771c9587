using System;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Represents a task that validates the resource operation.
    /// </summary>
    public class IsActivityTypeTask : IWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsActivityTypeTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="IsActivityTypeTask" /> class.
        /// </summary>
        public IsActivityTypeTask()
        {
            
        }

        /// <summary>
        /// Gets or sets the REST operation.
        /// </summary>
        public ResourceOperation Operation { get; set; }

        /// <summary>
        /// Gets or sets the handled activity.
        /// </summary>
        public ActivityModel Activity { get; set; }

        /// <summary>
        /// Gets or sets the type of the activity.
        /// </summary>
        public string ActivityType { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>Result of workflow task (<see cref="IWorkflowTaskResult" />).</returns>
        public IWorkflowTaskResult Execute()
        {
            // Operation is set but never read; only the activity type decides the result.
            Log.TraceBegin();

            // Missing inputs throw instead of failing the step, so misconfiguration stops the
            // workflow.
            if (this.Activity == null)
            {
                throw new WorkflowParameterException("Activity is a required parameter");
            }

            if (string.IsNullOrWhiteSpace(this.ActivityType))
            {
                throw new WorkflowParameterException("Activity Type is a required parameter");
            }

            var result = new WorkflowTaskResult();

            // Matching ignores case; a null ActivityType on the activity throws here.
            if (this.Activity.ActivityType.Equals(this.ActivityType, StringComparison.OrdinalIgnoreCase))
            {
                result.Success = true;
            }
            else
            {
                Log.DebugFormat("Activity Type does not match.  Expected: {0} Actual: {1}", this.ActivityType, this.Activity.ActivityType);
            }

            Log.TraceEnd();

            return result;
        }
    }
}
