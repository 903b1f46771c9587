/*
 * Fetches the overdue tickets under a help-desk token for OperationUserId, sends an overdue
 * notification for each one, and returns the fetched tickets. Every service call is blocked on, so
 * failures arrive as AggregateException. A failed fetch makes the task unsuccessful. A failed
 * notification is tolerated only when its REST error is 404; otherwise the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Net;
using System.Net.Http;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.Utilities.Extensions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(IEnumerable<TicketOverdueModel>))]
    public class FindOverdueTicketsTask : BaseWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FindOverdueTicketsTask));

        public FindOverdueTicketsTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator, IMessenger messenger, ITicketService ticketService)
            : base(identity, tokenGenerator)
        {
            this.TicketService = ticketService;
            this.Messenger = messenger;
        }

        public Guid OperationUserId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public ITicketService TicketService { get; }

        [WorkflowTaskSettings(Ignore = true)]
        public IMessenger Messenger { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var result = new WorkflowTaskResult();

            // The token holds only a UserId claim. It is applied before any ticket call, and both
            // GetOverdueTickets and SendOverdueNotification go through the same TicketService.
            var token = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("UserId", this.OperationUserId.ToString()));

            TicketService.Connection.ApplyToken(token);

            IEnumerable<TicketOverdueModel> overdue = null;
            try
            {
                overdue = TicketService.GetOverdueTickets().Result;

                var messengerQueue = this.Messenger.CreateQueue();

                // Notifications are sent one at a time and each is waited on. If one fails, later
                // tickets get no notification, while earlier ones were already sent.
                overdue.DoForEach(x => this.TicketService.SendOverdueNotification(x).Wait());
                result.Success = true;
            }
            catch (AggregateException aggregateException)
            {
                // A null overdue means the fetch itself failed, so there is nothing to return.
                if (overdue == null)
                {
                    result.Success = false;
                }
                else
                {
                    // Only the first RestRequestException among the inner exceptions is checked.
                    // Any other failure, including one with no RestRequestException, is rethrown
                    // unchanged by throw.
                    var exception = aggregateException.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                    // Handle specific REST errors

                    if (exception?.StatusCode == HttpStatusCode.NotFound)
                    {
                        result.Success = false;
                    }
                    else
                    {
                        // Rethrow if it's an unexpected exception
                        throw;
                    }
                }
            }

            // Output is set whenever the fetch succeeded, even if a 404 during notification made
            // Success false.
            if (overdue != null)
            {
                result.Output = overdue;
            }
            else
            {
                log.Debug("Task Failed: Overdue Tickets not found");
            }
            log.TraceEnd();
            return result;
        }
    }
}
