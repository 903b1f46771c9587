/*
 * Fetches one activity record for a workflow through the activity service, using a help-desk token
 * issued for the runner's identity. Execute parses the string ActivityId, adds a role claim,
 * applies the token and blocks on the lookup. On success the result carries the activity;
 * otherwise it is returned as first created.
 */
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to obtain the activity details using helpdesk endpoints.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(ActivityModel))]
    public class GetActivityTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetActivityTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetActivityTask"/> class.
        /// </summary>
        /// <param name="activityService">Activity Service</param>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        public GetActivityTask(IActivityService activityService, ClaimsIdentity identity, ITokenGenerator tokenGenerator)
            : base(identity, tokenGenerator)
        {
            ActivityService = activityService;
        }

        /// <summary>
        /// Gets or sets ID of the Activity you want to retrieve.
        /// </summary>
        public string? ActivityId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IActivityService ActivityService { get; set; }

        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            ActivityModel? activity = null;
            WorkflowTaskResult result = new WorkflowTaskResult();

            // Stays -1 when no ID is given, and that value then appears in the failure log below.
            int activityId = -1;
            if (!string.IsNullOrWhiteSpace(ActivityId))
            {
                // Non-numeric input such as "12a" throws out of Execute; blank input only logs a
                // warning.
                if (!int.TryParse(ActivityId, out activityId))
                {
                    throw new WorkflowParameterException("Activity ID cannot be parsed");
                }

                // The claim is added before the token is generated so that the token carries it.
                // Each Execute call adds another copy to the same Identity.
                Identity.AddClaim(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "WorkflowService"));
                string token = TokenGenerator.GenerateHelpDeskToken(Identity);
                ActivityService.Connection.ApplyToken(token);

                // Blocks on the call. A service failure surfaces as an AggregateException that
                // this task does not catch.
                activity = ActivityService.GetActivity(activityId).Result;
            }
            else
            {
                Log.Warn("Activity ID is not set");
            }

            if (activity is not null)
            {
                result.Success = true;
                result.Output = activity;
            }
            else
            {
                Log.DebugFormat("Task Failed: Activity not found - {0}.  Terminating Workflow", activityId);
            }
            Log.TraceEnd();
            return result;
        }
    }
}
