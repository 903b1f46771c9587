/*
 * Wraps a watchlist's report data as one CSV attachment string, named after the current time in
 * the watchlist email's time zone. Execute builds "filename=yyyy-MM-dd-HH-mm-ss.csv;" followed by
 * the data and returns it as a one-element array. Any failure is caught, logged and written to the
 * result's log instead.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text;

using log4net;

using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to run Report formatting
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(string[]))]
    public class FormatWatchlistCSVTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FormatWatchlistCSVTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatWatchlistCSVTask"/> class.
        /// </summary>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        public FormatWatchlistCSVTask(
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator
        ) : base(identity, tokenGenerator)
        {
        }

        public dynamic? ReportData { get; set; }

        public WatchlistEmailConfigSchedule? WatchlistConfig { get; set; }

        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            StringBuilder output = new StringBuilder();
            WorkflowTaskResult result = new WorkflowTaskResult();
            try
            {
                StringBuilder attachmentDetails = new StringBuilder();
                result.Output = null;
                List<string> outputs = new List<string>();

                // WatchlistConfig must actually be a WatchlistConfigModel; otherwise the cast
                // throws and the catch below records it.
                var emailConfig = ((WatchlistConfigModel)WatchlistConfig).EmailConfig;
                // DateTime.UtcNow has Kind Utc, so the conversion starts from UTC.
                string emailScheduleTime = ConvertDateTimeToLocalTime(DateTime.UtcNow, emailConfig);

                // The ";" after ".csv" separates the file name from the data appended next.
                attachmentDetails.Append("filename=").Append(emailScheduleTime).Append(".csv;");
                attachmentDetails.Append(ReportData);
                outputs.Add(attachmentDetails.ToString());

                result.Output = outputs.ToArray();
                result.Success = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                output.Append("FormatCSV Exception ");
                output.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                output.Append(ex.Message);
                output.AppendLine("]");
            }

            Log.TraceEnd();
            result.Log = output.ToString();
            return result;
        }

        private static string ConvertDateTimeToLocalTime(DateTime date, WatchlistEmailConfig emailConfig)
        {
            // Matches the configured zone by Id or by display name. If no system zone matches,
            // First throws InvalidOperationException, which Execute catches.
            TimeZoneInfo? emailTimeZone = TimeZoneInfo.GetSystemTimeZones().First(
                    x => x.Id == emailConfig.TimeZone
                    || x.DisplayName == emailConfig.TimeZone);

            date = TimeZoneInfo.ConvertTime(date, emailTimeZone);

            // For example, 13:05:09 local time ends the name in "-13-05-09".
            return date.ToString("yyyy-MM-dd-HH-mm-ss"); // ensures filesafe
        }
    }
}
