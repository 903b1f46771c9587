/*
 * Builds CSV export text for a scheduled report when its export format mentions CSV. Execute reads
 * the schedule's exportAs value. It hands custom reports to the reports utility. For other report
 * types it runs DownloadCsvsFromUrl, which serializes the report to JSON and asks the web view
 * service for tile data, and turns each returned tile object into one CSV string. Report,
 * ReportSchedule and ReportData must be set before Execute runs, and Execute catches exceptions
 * and writes their message to the result's Log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using HtmlAgilityPack;
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Reports.Utils;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(string[]))]
    internal class FormatReportCsvTask : BaseWorkflowTask
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(FormatReportCsvTask));
        private readonly IWebView2Service _cwes;
        private readonly IReportsUtils _reportsUtils;
        /// <summary>
        /// Property names go out in camel case, null members are left out, and enums are written as
        /// camel-case strings; these settings shape only the request JSON sent to the web view.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            NullValueHandling = NullValueHandling.Ignore,
            Converters =
            {
                new StringEnumConverter(new CamelCaseNamingStrategy(), allowIntegerValues: true)
            }
        };

        public FormatReportCsvTask(
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator,
            IReportServiceClient client,
            IWebView2Service webView2Service,
            IReportsUtils reportsUtils)
            : base(identity, tokenGenerator)
        {
            // A null client leaves ReportUrl null, and that null is passed on unchanged to the web
            // view service.
            ReportUrl = client?.GetReportHtmlUrl();
            _cwes = webView2Service;
            _reportsUtils = reportsUtils;
        }

        public Report Report { get; set; }
        public string ReportData { get; set; }
        public ReportSchedule ReportSchedule { get; set; }
        private string ReportUrl { get; }
        /// <summary>
        /// Nothing in this class assigns it again, so every web view call uses this request type.
        /// </summary>
        private WebViewRequestType WebViewRequest { get; set; } = WebViewRequestType.FormatCustomCsvForExportRequest;

        /// <summary>
        /// The response is parsed without a target type, so Output holds a Json.NET token tree that
        /// Execute walks dynamically. Exceptions are logged and rethrown, so TraceEnd is skipped on
        /// failure.
        /// </summary>
        private async Task<IWorkflowTaskResult> DownloadCsvsFromUrl()
        {
            var result = new WorkflowTaskResult
            {
                Success = true
            };

            try
            {
                var requestJson = JsonConvert.SerializeObject(Report, _jsonSerializerSettings);

                string jsonResponse = await _cwes.Start(WebViewRequest, requestJson, ReportSchedule.Definition, ReportData, ReportUrl);
                result.Output = JsonConvert.DeserializeObject(jsonResponse);
            }
            catch (Exception exception)
            {
                _log.Error(exception);
                throw;
            }

            ((ILoggerWrapper)_log).TraceEnd();

            return result;
        }

        public override IWorkflowTaskResult Execute()
        {
            ((ILoggerWrapper)_log).TraceBegin();

            var sb = new StringBuilder();
            var workflowTaskResult = new WorkflowTaskResult();

            try
            {
                // A null Definition or exportAs throws here and lands in the catch below.
                string exportTo = ReportSchedule.Definition.exportAs;
                workflowTaskResult.Output = null;
                // The match ignores case and matches anywhere in the value, so "csv,pdf"
                // qualifies.
                if (exportTo.Contains("CSV", StringComparison.OrdinalIgnoreCase))
                {
                    var csvReports = new List<string>();

                    // Watch-list tiles are named by metricId and get no report-name prefix.
                    bool isWatchList = Report.BaselineId == "watchlist";

                    if (Report.ReportType == ReportType.CustomReport)
                    {
                        workflowTaskResult.Output = _reportsUtils.FormatCustomCsvs(Report, ReportSchedule.Definition, ReportData);
                    }
                    else
                    {
                        // Runs the async download on the thread pool and blocks until it finishes.
                        // A failure arrives wrapped in an AggregateException and is handled by the
                        // catch below.
                        var getCsvJson = Task.Run(() => DownloadCsvsFromUrl());
                        getCsvJson.Wait();

                        dynamic reports = getCsvJson.Result.Output;
                        foreach (var report in reports)
                        {
                            // Plain values in the response array are skipped, so only object
                            // entries become files.
                            if (report.GetType() != typeof(Newtonsoft.Json.Linq.JValue))
                            {
                                var tileCsvContent = new StringBuilder();

                                string tileFileName = isWatchList ? report.metricId.ToString() : report.id.ToString();
                                // Only the text before the first underscore is kept. For example,
                                // id "sales_3" in report "Q1" becomes "Q1_sales".
                                tileFileName = tileFileName.Split('_')[0];

                                if (!isWatchList)
                                {
                                    tileFileName = $"{Report.Name}_{tileFileName}";
                                }
                                // No line break follows this header, so the column names share its
                                // line, as in "filename=Q1_sales.csv;Region,Total".
                                tileCsvContent.Append("filename=").Append(tileFileName).Append(".csv;");
                                // The tile data is round-tripped through JSON so that Json.NET's
                                // DataTable converter builds the columns from it.
                                DataTable dataTable = (DataTable)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(report.data), typeof(DataTable));

                                IEnumerable<string> columnNames = dataTable.Columns.Cast<DataColumn>().
                                                  Select(column => column.ColumnName).
                                                  ToList();
                                tileCsvContent.AppendLine(string.Join(",", columnNames));

                                foreach (DataRow row in dataTable.Rows)
                                {
                                    // Each value is wrapped in quotes with inner quotes doubled;
                                    // header names are written without quotes.
                                    IEnumerable<string> fields = row.ItemArray.Select(field =>
                                     "\"" + Convert.ToString(field).Replace("\"", "\"\"") + "\"");
                                    tileCsvContent.AppendLine(string.Join(",", fields));
                                }
                                csvReports.Add(tileCsvContent.ToString());
                            }
                        }
                        // If the response held no object entries, this is an empty array.
                        workflowTaskResult.Output = csvReports.ToArray();
                    }
                }
                // This is also reached when exportAs has no CSV, and then Output stays null.
                workflowTaskResult.Success = true;
            }
            catch (Exception e)
            {
                _log.Error(e);
                // Each failure adds one line of the form "FormatReportCSV Exception <time>
                // [<message>]".
                sb.Append("FormatReportCSV Exception ");
                sb.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                sb.Append(e.Message);
                sb.AppendLine("]");
            }

            ((ILoggerWrapper)_log).TraceEnd();

            workflowTaskResult.Log = sb.ToString();
            return workflowTaskResult;
        }
    }
}
