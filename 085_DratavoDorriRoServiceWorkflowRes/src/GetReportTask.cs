using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;

using ReportModel = Dratavo.DorriRo.Service.Contracts.Reports.Report;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to a report associated with the associated Schedule.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(ReportModel))]
    public class GetReportTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetReportTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetReportTask"/> class.
        /// </summary>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        /// <param name="reportsService">Report Service</param>
        public GetReportTask(
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator,
            IReportsService reportsService) : base(identity, tokenGenerator)
        {
            ReportsService = reportsService;
        }

        /// <summary>
        /// Gets or sets the id of the schedule you want to use.
        /// </summary>
        public ReportSchedule? ReportSchedule { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        private IReportsService ReportsService { get; set; }

        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            WorkflowTaskResult result = new WorkflowTaskResult();
            ReportModel? report = null;
            try
            {
                // The report is fetched in the context of the schedule's creator. A null
                // ReportSchedule throws NullReferenceException, which this catch does not handle.
                report = ReportsService.GetReport(ReportSchedule.ReportId, ReportSchedule.CreatedBy).Result;
            }
            catch (AggregateException ex)
            {
                Log.Error(ex);
                // The first InvalidOperationException inside the aggregate is logged in full;
                // otherwise the whole aggregate is.
                InvalidOperationException? apiEx = ex.InnerExceptions.OfType<InvalidOperationException>().FirstOrDefault();
                result.Success = false;
                result.Log = "GetReport Exception " + (apiEx ?? (Exception)ex).ToString();
            }

            if (report is not null)
            {
                result.Log = "GetReport Success";
                result.Success = true;
                result.Output = report;
            }
            else
            {
                // ReportSchedule is null-conditional here only for logging.
                Log.Debug("Task Failed: Report not found - " + ReportSchedule?.ToString());
            }

            Log.TraceEnd();
            return result;
        }
    }
}
