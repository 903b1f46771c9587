using System.Globalization;
using System.Security.Claims;
using System.Text;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Workflow task that moves a report's date range so it is relative to the schedule's last run;
    /// all dates are written as "yyyy-MM-dd".
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(Report))]
    public class UpdateReportDateTask : BaseWorkflowTask
    {
        static readonly ILog log = LogManager.GetLogger(typeof(UpdateReportDateTask));

        public UpdateReportDateTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
        }

        public Report Report { get; set; }

        public ReportSchedule ReportSchedule { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            StringBuilder logBuilder = new StringBuilder();
            WorkflowTaskResult result = new WorkflowTaskResult();
            Report report = null;

            try
            {
                var reportDefinition = Report.Definition;
                var reportRequest = reportDefinition.DataRequest;
                ReportDateRange date = reportRequest.Date;
                // A missing range type counts as "custom", which falls to the default case and
                // keeps the stored dates.
                string dateRangeType = date.DateRangeType ?? "custom";
                logBuilder.Append("dateRangeType: [");
                logBuilder.Append(dateRangeType);
                logBuilder.AppendLine("]");

                // The cast throws if the schedule has no LastRun.
                DateTime lastRun = (DateTime)ReportSchedule.LastRun;

                /*
                 * - last30Days calculated from Last Run minus 29 days
                 * - lastMonth is calculated from the first day of the previous month to the last day of the previous month
                 * - lastWeek is calculated from the first day of the previous week (sunday) to the last day of the previous week (saturday)
                 * - last7Days is calculated from seven days prior to Last Run date
                 * - week is calculated from sunday this week
                 * - month is calculated from the first day of this month
                 * - yesterday is calculated as one day prior to Last Run date
                 *
                 * Range	                                           Start Date	     End Date
                 *
                 *-----------------------------------------------+-----------------+---------------------
                 *
                 * Yesterday                                        last run - 24h      last run - 24h
                 *
                 *-----------------------------------------------+-----------------+---------------------
                 *  From last run date:
                 * 
                 * This week:                                       previous sunday         saturday
                 * This month:      (weekday)                       1st of the month        last run date
                 * Last week:                                       previous week sunday    previous week sat
                 * Last month:      (1st-last day of the month)     first day prev month    last day prev month
                 *-----------------------------------------------+-----------------+---------------------
                 * 
                 * Custom Range:
                 * No    changes   
                 *-----------------------------------------------+-----------------+---------------------
                 */
                var startDate = date.StartDate;
                var endDate = date.EndDate;

                switch (dateRangeType)
                {
                    case "Last 30 Days":
                    case "last30Days":
                        // Minus 29 days gives 30 days including the run day, for example last run
                        // 2024-03-31 gives 2024-03-02 to 2024-03-31.
                        startDate = lastRun.AddDays(-29).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = lastRun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Last Month":
                    case "lastMonth":
                        int year = lastRun.Year;
                        // January rolls back to December of the prior year, for example last run
                        // 2024-01-15 gives 2023-12-01 to 2023-12-31.
                        int month = lastRun.Month - 1;
                        if (month == 0)
                        {
                            month = 12;
                            year -= 1;
                        }
                        startDate = new DateTime(year, month, 1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        // The day before the first of the run month is the last day of the
                        // previous month, whatever its length.
                        endDate = new DateTime(lastRun.Year, lastRun.Month, 1).AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Month":
                    case "month":
                        startDate = new DateTime(lastRun.Year, lastRun.Month, 1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = lastRun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Yesterday":
                    case "yesterday":
                        startDate = lastRun.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = lastRun.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Today":
                    case "today":
                        startDate = lastRun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = lastRun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Last 7 Days":
                    case "last7Days":
                        // Minus 6 days gives seven days including the run day, for example
                        // 2024-03-10 gives 2024-03-04 to 2024-03-10.
                        startDate = lastRun.AddDays(-6).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = lastRun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Last Week":
                    case "lastWeek":
                        // The run date goes back one week, then back to that week's Sunday, since
                        // DayOfWeek counts from Sunday = 0.
                        DateTime lastWeekSunday = CultureInfo.InvariantCulture.Calendar.AddWeeks(lastRun, -1);
                        DateTime priorWeekMonday = lastWeekSunday.AddDays(-(int)lastWeekSunday.DayOfWeek);
                        startDate = priorWeekMonday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = priorWeekMonday.AddDays(6).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    case "Week":
                    case "week":
                        // DayOfWeek counts Sunday as 0, so this gives the Sunday of the run week
                        // and the end is the next Saturday.
                        var thisWeekSaturday = lastRun.AddDays(-(int)lastRun.DayOfWeek);
                        startDate = thisWeekSaturday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        endDate = thisWeekSaturday.AddDays(6).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;

                    default:
                        // for default date range setting. No changes required.
                        break;
                }

                // The records are copied with "with", so the input Report is left unchanged and a
                // new one is output.
                reportDefinition = reportDefinition with
                {
                    DataRequest = reportRequest with
                    {
                        Date =
                        date with
                        {
                            StartDate = startDate,
                            EndDate = endDate,
                        }
                    }
                };

                // Success and output are set only when this assignment is reached.
                report = Report with { Definition = reportDefinition };

                logBuilder.Append("Date Range: [");
                logBuilder.AppendLine(reportDefinition.DataRequest.Date.ToString());
                logBuilder.AppendLine("]");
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
