/*
 * Prepares a report for a full export by lifting the paging limits on every chart. Each chart and
 * its Params are copied, TakeEntries is set to a large bound and SkipEntries to 0, and the copies
 * go into a new Report built with record with-expressions, so the input Report is left as it was.
 * The new report becomes the output with Success true. If an AggregateException is caught, Success
 * is false, the report stays null and an error line is written to the log; other exceptions
 * propagate.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(Report))]
    public class UpdateReportPageSizeTask : BaseWorkflowTask
    {
        static readonly ILog log = LogManager.GetLogger(typeof(UpdateReportPageSizeTask));

        public UpdateReportPageSizeTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
        }

        public Report Report { get; set; }


        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            StringBuilder logBuilder = new StringBuilder();
            WorkflowTaskResult result = new WorkflowTaskResult();
            Report report = null;

            try
            {
                var reportDefinition = Report.Definition;

                // Select is lazy, so the copies are made when ToList runs below, still inside the
                // try.
                var adjustedCharts = reportDefinition.DataRequest.Charts.Select(chart =>
                {
                    // A with { } copy is shallow, so without the copy on the next line Params
                    // would still be shared with the input chart.
                    var updatedChart = chart with { };
                    // Params are copied before they are changed, so the original Params
                    // object stays as it was.
                    updatedChart.Params = chart.Params is not null ? chart.Params with { } : chart.Params;

                    if (updatedChart.Params != null)
                    {
                        // int.MaxValue / 2 is 1073741823, which is large enough to take every row
                        // while staying within int.
                        updatedChart.Params.TakeEntries = int.MaxValue / 2; // avoid sql error converting integer to int bigint
                        // A chart with null Params is passed through as a copy with no changes.
                        updatedChart.Params.SkipEntries = 0;
                    }
                    return updatedChart;
                });


                report = Report with { Definition = reportDefinition with { DataRequest = reportDefinition.DataRequest with { Charts = adjustedCharts.ToList() } } };

            }
            catch (AggregateException aggregateException)
            {
                log.Error(aggregateException);
                var ioException = aggregateException.InnerExceptions.OfType<IOException>().FirstOrDefault();
                result.Success = false;
                logBuilder.Append("Error: ");
                logBuilder.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                logBuilder.Append(ioException.Message);
                logBuilder.AppendLine("]");
            }

            // Log is set on success too, when it is an empty string.
            result.Log = logBuilder.ToString();
            if (report != null)
            {
                result.Success = true;
                result.Output = report;
            }

            log.TraceEnd();
            return result;
        }
    }
}
