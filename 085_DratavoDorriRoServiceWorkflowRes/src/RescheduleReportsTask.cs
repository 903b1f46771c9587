/*
 * Executes each given report schedule through the report schedule client. The calls run under a
 * help-desk token whose UserId claim is OperationUserId. When every schedule runs, Success is true
 * and the same array becomes the Output. A not-found REST error ends the run with Success false
 * and a debug message, and any other aggregate failure is rethrown to the caller.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Claims;

using log4net;

using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(ReportSchedule[]))]
    public class RescheduleReportsTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RescheduleReportsTask));

        public RescheduleReportsTask(IReportScheduleServiceClient scheduleClient, ClaimsIdentity identity,
            ITokenGenerator tokenGenerator, IMessenger messenger, IReportServiceClient reportClient) : base(identity, tokenGenerator)
        {
            ReportClient = reportClient;
            Messenger = messenger;
            ReportScheduleClient = scheduleClient;
        }

        public ReportSchedule[] ReportSchedules { get; set; }

        public Guid OperationUserId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IReportScheduleServiceClient ReportScheduleClient { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IReportServiceClient ReportClient { get; }

        [WorkflowTaskSettings(Ignore = true)]
        public IMessenger Messenger { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            var result = new WorkflowTaskResult();

            // The token names the operating user, so schedules are executed on that user's behalf.
            var token = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("UserId", OperationUserId.ToString()));
            ReportScheduleClient.Connection.ApplyToken(token);
            ReportSchedule[] processedSchedules = null;

            try
            {
                // Schedules run one at a time in array order. Wait surfaces a failure as an
                // AggregateException and stops the loop, so the schedules before the failing one
                // have already run and stay run.
                ReportSchedules.DoForEach(s => ReportScheduleClient.ExecuteReport(s).Wait());
                processedSchedules = ReportSchedules;
            }
            catch (AggregateException e)
            {
                // Only the first RestRequestException among the inner exceptions is checked. An
                // aggregate without one, or whose first one has another status, is rethrown with
                // its original stack trace.
                var innerExRestRequestException = e.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                if (innerExRestRequestException != null && innerExRestRequestException.StatusCode == HttpStatusCode.NotFound)
                {
                    result.Success = false;
                }
                else
                {
                    throw;
                }
            }

            // processedSchedules is only assigned when every schedule ran, so a caught NotFound
            // takes the else branch and Success stays false.
            if (processedSchedules != null)
            {
                result.Success = true;
                result.Output = processedSchedules;
            }
            else
            {
                Log.Debug("Task Failed: Report not found - ");
            }

            Log.TraceEnd();

            return result;
        }
    }
}
