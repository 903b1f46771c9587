/*
 * Turns report tables into CSV text, one output string per table. The tables are serialized with
 * ToString and sent to the WebView2 service as a FormatTableToCSV request. The reply is a JSON
 * array of string arrays, flattened into one sequence in which each entry is a JSON DataTable
 * matched by position to a table. Execute blocks on that call, then writes each DataTable as a
 * file-name prefix, a header line and quoted rows. Any failure is caught and reported in the
 * result log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;



namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(string[]))]
    class FormatCsvTask : BaseWorkflowTask
    {
        private readonly IWebView2Service webView2Service;
        public bool CamelCase { get; set; } = true;
        public string Language { get; set; } = "en-US";
        public FormatCsvTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator, IWebView2Service webView2Service) : base(identity, tokenGenerator)
        {
            this.webView2Service = webView2Service;
        }
        public IDataTables Tables { get; set; }
        public string Timezone { get; set; }
        private static readonly ILog log = LogManager.GetLogger(typeof(FormatCsvTask));

        /// <summary>
        /// Returns the value unchanged unless it contains a comma, double quote, CR or LF. In that
        /// case it doubles each quote and wraps the value in quotes, so say "hi", ok becomes "say
        /// ""hi"", ok".
        /// </summary>
        private static string QuoteCsvField(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private async Task<IEnumerable<string>> FormatCSVFromHTML()
        {
            List<String[]> toReturn = new List<String[]>();
            try
            {
                var scheduleDefinition = new ReportScheduleDefinition { language = this.Language, timezone = this.Timezone };
                var printContent = await this.webView2Service.Start(WebViewRequestType.FormatTableToCSV, null, scheduleDefinition, this.Tables.ToString(), null);
                // The flattening in the return concatenates the inner arrays in order, and Execute
                // pairs the resulting entries with the tables by position. A failure here is
                // logged and rethrown, so Execute logs it a second time.
                toReturn.AddRange(JsonConvert.DeserializeObject<String[][]>(printContent));
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            log.TraceEnd();
            return toReturn.SelectMany(entries => entries);
        }
        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var logHeader = new StringBuilder();
            var result = new WorkflowTaskResult();
            List<string> updatedTables = new List<string>();

            try
            {
                // Task.Run with Wait wraps any failure in an AggregateException. The general catch
                // below handles it, so ex.Message there is the aggregate's message.
                var task = Task.Run(() => this.FormatCSVFromHTML());
                task.Wait();
                var csvString = task.Result.ToArray();
                var index = 0;
                var tablesRelatedCollection = this.Tables.ToArray();
                foreach (var csv in csvString)
                {
                    var tablesRelatedToCSV = tablesRelatedCollection[index];
                    // An empty entry produces no output string, but index still advances so later
                    // entries stay paired with their tables. An entry beyond the table count
                    // throws IndexOutOfRangeException, which the catch below handles.
                    if (!csv.IsNullOrEmpty())
                    {
                        DataTable dt = (DataTable)JsonConvert.DeserializeObject(csv, typeof(DataTable));
                        var recordsBuilder = new StringBuilder();
                        var fileName = tablesRelatedToCSV.Key;
                        // Only the part of the key before the first underscore names the file; for
                        // example, key Tickets_open gives filename=Tickets.csv;.
                        fileName = fileName.Split('_')[0];
                        // The prefix and the header share one line with no separator, so an output
                        // string starts like filename=Tickets.csv;Id,Title. Column names are not
                        // passed through QuoteCsvField.
                        recordsBuilder.Append("filename=").Append(fileName).Append(".csv;");
                        IEnumerable<string> columnNames = dt.Columns.Cast<DataColumn>().Select(column => column.ColumnName);

                        recordsBuilder.AppendLine(string.Join(",", columnNames));
                        foreach (DataRow row in dt.Rows)
                        {
                            IEnumerable<string> fields = row.ItemArray.Select(field => QuoteCsvField(field.ToString()));
                            // Values are joined with commas; a field containing a comma, quote or
                            // newline is wrapped in quotes.
                            recordsBuilder.AppendLine(string.Join(",", fields));
                        }

                        updatedTables.Add(recordsBuilder.ToString());
                    }
                    index++;
                }

                result.Output = updatedTables.ToArray();

                result.Success = true;
            }
            catch (Exception ex)
            {
                // On failure Success is never set to true and Output stays unset. The message goes
                // to result.Log with an invariant-culture timestamp.
                log.Error(ex);
                logHeader.Append("FormatReportCSV Exception ");
                logHeader.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                logHeader.Append(ex.Message);
                logHeader.AppendLine("]");
            }
            log.TraceEnd();
            result.Log = logHeader.ToString();
            return result;
        }
    }
}
