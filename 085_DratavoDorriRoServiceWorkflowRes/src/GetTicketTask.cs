using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Represents a task that gets ticket.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(TicketModel))]
    public class GetTicketTask : BaseWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetTicketTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetTicketTask" /> class.
        /// </summary>
        public GetTicketTask(ITicketService ticketService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            TicketService = ticketService;
        }

        /// <summary>
        /// Gets or sets the ticket ID to retrieve.
        /// </summary>        
        public string TicketId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include draft tickets (true) or not (false) in the result.
        /// </summary>
        public bool IncludeDraftTickets { get; set; }

        /// <summary>
        /// Gets or sets the operation user ID.
        /// </summary>
        public Guid OperationUserId { get; set; }

        /// <summary>
        /// Gets or sets the ticket service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public ITicketService TicketService { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>
        /// Result of workflow task (<see cref="IWorkflowTaskResult"/>).
        /// </returns>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // Blank or whitespace IDs throw instead of failing the step, so a misconfigured
            // workflow stops here.
            if (string.IsNullOrWhiteSpace(TicketId))
            {
                throw new Exceptions.WorkflowParameterException("Ticket ID is not set");
            }

            var result = new WorkflowTaskResult();

            // The token carries the operation user so the ticket service sees the request as made
            // by that user.
            var token = TokenGenerator.GenerateHelpDeskToken(
                Identity,
                new Claim("UserId", OperationUserId.ToString()));

            // The token must be on the connection before GetTicket is called.
            TicketService.Connection.ApplyToken(token);

            Contracts.Ticket.ExtendedTicketModel ticket = null; 

            try
            {
                // Result blocks on the call, so a failed request arrives as an AggregateException
                // wrapping the real error.
                ticket = TicketService.GetTicket(TicketId).Result;
            }
            catch (AggregateException ex)
            {
                var requestException = ex
                    .InnerExceptions.OfType<RestRequestException>().FirstOrDefault();

                // If ticket is removed on the ticket creation, then get API return with 404 not found exception 
                // in that case inside GetTicket workflow we eat the exception and use result.Success as false

                if (requestException != null && requestException.StatusCode == HttpStatusCode.NotFound)
                {
                    // Only a 404 is turned into a failed step; any other error is rethrown and
                    // stops the workflow.
                    result.Success = false;
                }
                else
                {
                    throw;
                }
            }

            // Ticket is null here after a 404, and also if the service returns null; both leave
            // Success false.
            if (ticket != null)
            {
                // If IncludeDraftTicket is disabled, skip tickets in draft status
                if (IncludeDraftTickets ||
                    !string.Equals(ticket.Status, "draft", StringComparison.OrdinalIgnoreCase))
                {
                    result.Success = true;
                    // Output is set only on success; a draft ticket skipped when drafts are
                    // excluded leaves Success false and Output null.
                    result.Output = ticket;
                }
                else
                {
                    Log.Debug("Draft tickets are ignored");
                }
            }
            else
            {
                Log.Debug("Task Failed: Ticket not found - " + TicketId);
            }

            Log.TraceEnd();
            
            return result;
        }
    }
}
