/*
 * Turns a report into a PDF during a workflow, but only when the schedule's export setting asks
 * for one. Execute checks that setting and then blocks on RunAsync. RunAsync calls
 * GetpdfContentAsync, which sends the camelCase-serialized report, the schedule definition, the
 * report data and the report HTML URL to the WebView2 service, then repacks the reply. Report,
 * ReportSchedule and ReportData must be set before Execute runs. The task's text log is gathered
 * in a builder and placed on the returned result.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using log4net;

using static Dratavo.DorriRo.Framework.Core.Constants;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;

using Report = Dratavo.DorriRo.Service.Contracts.Reports.Report;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to run Report formatting into Pdf
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(string))]
    internal class FormatReportPdfTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FormatReportPdfTask));
        private readonly string _host;
        private readonly IWebView2Service _webView2Service;
        /// <summary>
        /// Shared serializer settings for the report sent to WebView2: camelCase names, null
        /// members left out, and enums written as camelCase strings. The converter's second
        /// argument also lets enums be read from integers.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = false,
            UnknownTypeHandling = JsonUnknownTypeHandling.JsonElement,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
        };
        /// <summary>
        /// Initializes a new instance of the <see cref="FormatReportPdfTask"/> class.
        /// </summary>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        /// <param name="client">Report service client</param>
        /// <param name="webView2Service">WebView2Service for pdf geneneration</param>
        public FormatReportPdfTask(
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator,
            IReportServiceClient client,
            IWebView2Service webView2Service
        ) : base(identity, tokenGenerator)
        {
            // A null client leaves _host null, and that null is passed on to the WebView2 request.
            _host = client?.GetReportHtmlUrl();
            _webView2Service = webView2Service;
        }
        public Report? Report { get; set; }
        public string? ReportData { get; set; }
        public ReportSchedule? ReportSchedule { get; set; }
        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            StringBuilder output = new StringBuilder();
            IWorkflowTaskResult result = new WorkflowTaskResult();
            try
            {
                // Case-insensitive substring test, so an export setting such as "csv,pdf" also
                // selects PDF.
                if (ReportSchedule.Definition.exportAs.Contains("PDF", StringComparison.OrdinalIgnoreCase))
                {
                    Log.InfoFormat("PDF selected, running pdf for {0}", Report.Name);
                    output.Append(CultureInfo.InvariantCulture, $"PDF selected, running pdf for {Report.Name}");
                    output.AppendLine();
                    // Execute is synchronous, so the async work runs on the thread pool and is
                    // waited on here. A failure inside it reaches the catch below wrapped in an
                    // AggregateException.
                    Task<IWorkflowTaskResult> task = Task.Run(RunAsync);
                    task.Wait();
                    result = task.Result;
                }
                else
                {
                    Log.InfoFormat("PDF NOT selected, skipping pdf for {0}", Report.Name);
                    output.AppendFormat(CultureInfo.InvariantCulture, "PDF NOT selected, skipping pdf for {0}", Report.Name);
                    // Skipping the PDF still counts as success, with no output for later steps.
                    result = new WorkflowTaskResult { Success = true, Output = null };
                    output.Append(result.Log);
                }
            }
            catch (Exception ex)
            {
                output.Append("Exception ");
                output.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                output.Append(ex.Message);
                output.AppendLine("]");
                // If an exception is caught, result is still the empty instance created before the
                // try.
                Log.Error(ex);
            }
            finally
            {
                Log.TraceEnd();
            }

            ((WorkflowTaskResult)result).Log = output.ToString();
            return result;
        }

        private async Task<IWorkflowTaskResult> RunAsync()
        {
            WorkflowTaskResult result = new();

            try
            {
                string pdfPath = await GetpdfContentAsync();
                result.Success = true;
                result.Output = pdfPath;
                result.Log = "FormatPDF WebView2 executed successfully";
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown, so Execute's catch records it again.
                Log.Error(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Result has the form "name;splitFileNamePdf;base64". For a reply
        /// "x;filename=My%20Report.pdf;base64,AAAA", it returns "My
        /// Report.pdf;splitFileNamePdf;AAAA".
        /// </summary>
        private async Task<string> GetpdfContentAsync()
        {
            // we need to perform some voodoo witchcraft here to unpack the file results we are expecting from the ManagedWebView2 service
            // in this format we get from the WebViewService;
            // filename={fileName};base64,{pdfstreamsasbase64}
            string htmlContent = await _webView2Service.Start(
                WebViewRequestType.GenerateReportToPdf,
                JsonSerializer.Serialize(Report, options),
                ReportSchedule.Definition,
                ReportData,
                _host
                );

            // Index 1 takes the text after the first ";filename=" marker. A reply without that
            // marker throws IndexOutOfRangeException here.
            var returnData = htmlContent.Split(";filename=")[1].Split(";base64,");
            // The file name arrives URL-escaped, so %20 becomes a space.
            string atttachmentFileName = Uri.UnescapeDataString(returnData.First());
            string attachmentArray = returnData.Last();
            return atttachmentFileName + ";splitFileNamePdf;" + attachmentArray;
        }
    }
}
