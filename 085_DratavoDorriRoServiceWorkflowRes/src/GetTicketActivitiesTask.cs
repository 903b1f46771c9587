using System.Collections.Generic;
using System.Security.Claims;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Declares a sequence of activity models as output, but Execute never sets one; callers always
    /// get a successful result with no output.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(IEnumerable<Contracts.Activity.ActivityModel>))]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class GetTicketActivitiesTask : BaseWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetTicketActivitiesTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetTicketActivitiesTask" /> class.
        /// </summary>
        public GetTicketActivitiesTask(ITicketActivitiesService ticketActivitiesService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            // The service is stored but Execute never calls it, so no token is applied to its
            // connection.
            TicketActivitiesService = ticketActivitiesService;
        }

        /// <summary>
        /// Gets or sets the ticket ID to retrieve.
        /// </summary>        
        public string TicketId { get; set; }

        /// <summary>
        /// Gets or sets the ticket service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public ITicketActivitiesService TicketActivitiesService { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>
        /// Result of workflow task (<see cref="IWorkflowTaskResult"/>).
        /// </returns>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // Success is always true and Output always null, whatever TicketId holds, including
            // null or empty.
            var result = new WorkflowTaskResult();

            result.Success = true;
            result.Output = null;

            Log.TraceEnd();

            return result;
        }
    }
}
