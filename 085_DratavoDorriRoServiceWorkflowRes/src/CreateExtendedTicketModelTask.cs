/*
 * Combines a ticket and its reporter into an ExtendedTicketModel. Both inputs are required, the
 * ticket's fields are carried over with ShallowCopy, and ReporterName is filled from the
 * reporter's FullName.
 */
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.Reporter;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(ExtendedTicketModel))]
    public class CreateExtendedTicketModelTask : IWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CreateExtendedTicketModelTask));
        public TicketModel Ticket { get; set; }
        public ReporterModel Reporter { get; set; }

        public IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            // Missing inputs throw WorkflowParameterException instead of returning an unsuccessful
            // result, so Execute ends before TraceEnd is logged.
            if(Ticket == null)
            {
                throw new WorkflowParameterException("Ticket is missing");
            }
            if(Reporter == null)
            {
                throw new WorkflowParameterException("Reporter is missing");
            }
            var extendedTicketModel = Ticket.ShallowCopy<ExtendedTicketModel, TicketModel>();
            extendedTicketModel.ReporterName = Reporter.FullName;
            // Success is always true here, because any failure has already thrown above.
            var result = new WorkflowTaskResult
            {
                Success = true,
                Output = extendedTicketModel
            };
            log.TraceEnd();
            return result;
        }
    }
}
