/*
 * Outputs a copy of the watch list with the reporter's e-mail appended when the ticket was
 * reported by e-mail. Ticket and Reporter are required and raise a parameter exception when null.
 * WatchList is optional and starts the list empty when null.
 */
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Reporter;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(List<string>))]
    public class AddToWatchListIfTicketCreatedFromEmailTask : IWorkflowTask
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AddToWatchListIfTicketCreatedFromEmailTask));
        public TicketModel Ticket { get; set; }
        public IEnumerable<string> WatchList { get; set; }
        public ReporterModel Reporter { get; set; }

        public IWorkflowTaskResult Execute()
        {
            _Logger.TraceBegin();

            var updatedWatchList = new List<string>();

            if (Ticket is null)
            {
                throw new WorkflowParameterException("Ticket is a required parameter");
            }

            if (Reporter is null)
            {
                throw new WorkflowParameterException("Reporter is a required parameter");
            }

            if (WatchList is not null)
            {
                updatedWatchList.AddRange(WatchList);
            }

            // Check if reported method is email
            // Add to watchlist if email not in watchlist
            if (Ticket.ReportedMethod.Equals("email", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(Reporter.Email) &&
                !updatedWatchList.Any(b => string.Equals(b, Reporter.Email, StringComparison.OrdinalIgnoreCase)))
            {
                updatedWatchList.Add(Reporter.Email);
            }

            // Success is true whether or not an address was added; without an addition the output
            // is just the copied list.
            var operationResult = new WorkflowTaskResult
            {
                Output = updatedWatchList,
                Success = true
            };

            _Logger.TraceEnd();
            return operationResult;
        }
    }
}
