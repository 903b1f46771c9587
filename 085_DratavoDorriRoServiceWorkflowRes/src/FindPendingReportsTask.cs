/*
 * Fetches the report schedules that are due and, for each one, updates it for OperationUserId and
 * publishes a Report.Execute update message; the schedules are then returned. Each schedule gets
 * its own messenger queue, which is flushed and waited on before the next schedule is handled, so
 * messages go out in schedule order. A failed fetch gives an unsuccessful result, and so does a
 * 404 REST error during processing. Any other failure is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;

using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;

using log4net;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(IEnumerable<ReportSchedule>))]
    public class FindPendingReportsTask : BaseWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FindPendingReportsTask));

        public FindPendingReportsTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator, IMessenger messenger, IReportsScheduleService reportsScheduleService)  
            : base(identity, tokenGenerator)
        {
            this.Messenger = messenger;
            this.ReportScheduleService = reportsScheduleService;
        }

        /// <summary>
        /// Used only in the debug message when no schedules were fetched. It does not select which
        /// schedules are processed.
        /// </summary>
        public ReportSchedule ReportSchedule { get; set; }
        public Guid OperationUserId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        private IReportsScheduleService ReportScheduleService { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        private IMessenger Messenger { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var result = new WorkflowTaskResult();

            IEnumerable<ReportSchedule> schedules = null;
            try
            {
                schedules = ReportScheduleService.GetPendingReports().Result;
                // Count() enumerates the sequence once for logging, before DoForEach walks it
                // again.
                log.Debug($"Sending {schedules.Count()} schedules to report schedules.");
                // Each update and publish is waited on, so Execute returns only after they finish,
                // and their exceptions reach the catch below.
                schedules.DoForEach(schedule => {
                    var messengerQueue = this.Messenger.CreateQueue();

                    // The third argument is passed as true. The returned schedule, not the input,
                    // becomes the message's NewValue, while ElementId still comes from the input
                    // schedule's Id.
                    var updatedSchedule = ReportScheduleService.UpdateSchedule(schedule, this.OperationUserId, true).Result;
                    var message = new OperationMessageContent<ReportSchedule>
                    {
                        Operation = ResourceOperation.Update,
                        ElementId = schedule.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        ElementType = "Report",
                        ElementSource = "reports",
                        UserId = this.OperationUserId,
                        NewValue = updatedSchedule
                    };
                    messengerQueue.Publish("Report.Execute", message);

                    // Because each schedule is flushed and waited on in turn, a failure on one
                    // schedule leaves every schedule before it already updated and published.
                    messengerQueue.FlushAsync().Wait();
                });
                result.Success = true;
            }
            catch (AggregateException aggregateException)
            {
                if (schedules == null)
                {
                    result.Success = false;
                }
                else
                {
                    // Only the first RestRequestException is inspected. A 404 turns into Success
                    // false, while the fetched schedules are still returned as output.
                    var exception = aggregateException.InnerExceptions.OfType<RestRequestException>()
                        .FirstOrDefault();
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

            // The schedules are returned once their messages have been processed.
            if (schedules != null)
            {
                result.Output = schedules;
            }
            else
            {
                log.Debug("Task Failed: Report not found - " + ReportSchedule);
            } 
            log.TraceEnd();
            return result;
        }
    }
}
