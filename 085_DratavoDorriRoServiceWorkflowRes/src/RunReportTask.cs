/*
 * Runs a scheduled report as a workflow task and returns the report data as a JSON string in the
 * result's Output. Web reports are fetched from the pages service under a help-desk token issued
 * for the schedule's creator. The first request covers the whole page, then one extra request is
 * made per chart-filter cascading entry, and each extra result is merged into the page data by
 * chartId. App-usage-per-device reports come from the custom data provider instead. Execute reads
 * Report, and ReportSchedule for both handled types, so both must be set before it is called.
 */
using log4net;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Declares a string output, matching the JSON page data placed in Output.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(string))]
    public class RunReportTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RunReportTask));

        public RunReportTask(
            IPagesService pagesService, ClaimsIdentity identity, ITokenGenerator tokenGenerator,
            IReportsCustomDataProvider reportsCustomDataProvider)
            : base(identity, tokenGenerator)
        {
            PagesService = pagesService;
            ReportsCustomDataProvider = reportsCustomDataProvider;
        }

        public Report Report { get; set; }

        public ReportSchedule ReportSchedule { get; set; }

        private IPagesService PagesService { get; }

        private IReportsCustomDataProvider ReportsCustomDataProvider { get; }

        /// <summary>
        /// Success is set true only when page data was obtained. For a report type other than the
        /// two handled, nothing is fetched, Output stays unset and the returned log is empty.
        /// </summary>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            WorkflowTaskResult result = new WorkflowTaskResult();

            StringBuilder taskLog = new StringBuilder();

            string pageData = null;

            if (Report.ReportType == ReportType.Web)
            {
                // A child page config, when present, takes precedence over the top-level page when
                // choosing which page to fetch.
                string pageName = Report.Definition.ChildPageConfig == null ? Report.Definition.PageConfig.BaselineId : Report.Definition.ChildPageConfig.Page.BaselineId;

                // The token carries the schedule creator's id as a UserId claim, so pages are
                // queried for that user. It is applied to the connection before any GetPageData
                // call.
                string helpDeskToken = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("UserId", ReportSchedule.CreatedBy.ToString()));

                PagesService.Connection.ApplyToken(helpDeskToken);

                try
                {
                    OIReportDefinition reportDefinition = Report.Definition;
                    string? pageConfigDeviceId = reportDefinition.PageConfig.SelectedDeviceInfo?.Id;
                    // A missing profile becomes -1. The spotlight page, matched here ignoring
                    // case, always gets -1 whatever the report's profile is.
                    int profileId = Report.ProfileId ?? -1;
                    if (pageName.Equals("sb-spotlight", StringComparison.OrdinalIgnoreCase))
                    {
                        profileId = -1;
                    }
                    
                    DataRequestPostDto dataRequest = BuildDataRequest(pageConfigDeviceId, reportDefinition, pageName, profileId);
                    // Serializing the request only when debug logging is on avoids that cost
                    // otherwise.
                    if (Log.IsDebugEnabled)
                    {
                        StringWriter stringWriter = new StringWriter();
                        JsonSerializer deviceAnalysisJsonSerializer = new JsonSerializer();
                        deviceAnalysisJsonSerializer.Serialize(stringWriter, dataRequest);
                        Log.Debug("GetPageData DataRequest: {" + stringWriter + "}");
                    }

                    // .Result blocks until the fetch completes and wraps any failure in
                    // AggregateException, which the catch below handles.
                    pageData = PagesService.GetPageData(pageName, dataRequest).Result;

                    // This part to get Data from the Chart Coloumn Filter Case.
                    var filters = dataRequest.Charts;
                    var cascadingFilters = dataRequest.CascadingFilters;
                    if (filters != null && cascadingFilters != null)
                    {
                        // Each chart-filter entry triggers a separate fetch carrying only the
                        // matching charts and the cascading filters that precede it in the
                        // dictionary's enumeration order. For example, at index 2 it carries the
                        // first two entries. Entries with other keys are skipped.
                        for (int index = 0; index < cascadingFilters.Count; index++)
                        {
                            var cascadingItem = cascadingFilters.ElementAtOrDefault(index);
                            if (cascadingItem.Key.StartsWith("filterChartIdx-"))
                            {
                                // A fresh request is built each time, so narrowing its Charts and
                                // CascadingFilters leaves dataRequest holding the full lists for
                                // later iterations.
                                DataRequestPostDto dataRequestChartFilter = BuildDataRequest(pageConfigDeviceId, reportDefinition, pageName, profileId);
                                // Strips the 15-character "filterChartIdx-" prefix, so
                                // "filterChartIdx-3" leaves "3". The match below is exact or up to
                                // an underscore suffix, so "3" selects "3" and "3_w" but not "30".
                                var chart = cascadingItem.Key.Substring(15, cascadingItem.Key.Length - 15);
                                var selChart = filters.Where(c => string.Equals(c.Id, chart, StringComparison.Ordinal) || c.Id.StartsWith(chart + "_", StringComparison.Ordinal));
                                dataRequestChartFilter.Charts = selChart.ToList();
                                dataRequestChartFilter.CascadingFilters = new Dictionary<string, PageCascadingFilterDto>(cascadingFilters.Take(index));
                                // Series from this fetch replace entries with the same chartId in
                                // the accumulated page data.
                                pageData = MergeSeries(PagesService.GetPageData(pageName, dataRequestChartFilter).Result, pageData);
                            }                            
                        }
                    }
                }
                catch (AggregateException ex)
                {
                    // A fault in any web fetch discards data already fetched, so no partial result
                    // is returned. The log records the full exception, a timestamp and, in
                    // brackets, the first RestRequestException message if there is one.
                    result.Success = false;
                    pageData = null;

                    Log.Error("RunReportTask Exception", ex);

                    taskLog.Append("RunReportTask Exception: ");
                    taskLog.AppendLine(ex.ToString());
                    taskLog.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                    if (ex.InnerExceptions.Count > 0)
                    {
                        RestRequestException? exception = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                        taskLog.Append(exception?.Message);
                    }
                    taskLog.AppendLine("]");
                }
            }
            else if (Report.ReportType == ReportType.AppUsagePerDevice)
            {
                // This also blocks on .Result, but it sits outside the try, so a failure here is
                // not caught by this method.
                pageData = ReportsCustomDataProvider.GetAppUsagePerDeviceReportData(ReportSchedule.CreatedBy, Report).Result;
            }

            // The log is attached whether or not the task succeeded.
            result.Log = taskLog.ToString();
            if (pageData != null)
            {
                result.Success = true;
                result.Output = pageData;
            }

            Log.Info($"RunReportTask Completed ");
            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Copies the report's stored request into a new DTO, converting charts and cascading
        /// filters to the service's types and using the given profile id. The device id goes to
        /// ChildId for a fixed set of page names, matched exactly and case-sensitively, and to
        /// McDeviceId for any other name. For example, "as-info" fills ChildId.
        /// </summary>
        private DataRequestPostDto BuildDataRequest(string? pageConfigDeviceId, OIReportDefinition reportDefinition, string pageName, int profileId)
        {
            DataRequestPostDto dataRequest = new DataRequestPostDto
            {
                ShiftId = reportDefinition.DataRequest.ShiftId,
                Date = new DateFilterDto
                {
                    StartDate = reportDefinition.DataRequest.Date.StartDate,
                    EndDate = reportDefinition.DataRequest.Date.EndDate,
                    DateRangeType = reportDefinition.DataRequest.Date.DateRangeType
                },
                Charts = reportDefinition.DataRequest.Charts.Select(c => new DashboardElementFilterDto()
                {
                    Id = c.Id,
                    Params = c.Params?.ToDictionary()
                }).ToList(),
                ProfileId = profileId,
                CascadingFilters = BuildCascadingFilters(reportDefinition.DataRequest.CascadingFilters),
                McGroups = new GroupFilterDto()
                {
                    gLst = reportDefinition.DataRequest.McGroup?.gLst
                }
            };

            if (pageName == "as-info" || pageName == "as-info_w" || pageName == "web-as-info" || pageName == "sb-spotlight" || pageName == "lockdown-user")
            {
                dataRequest.ChildId = pageConfigDeviceId;
            }
            else
            {
                dataRequest.McDeviceId = pageConfigDeviceId;
            }
            return dataRequest;
        }

        /// <summary>
        /// Returns null for a null input, so the request then carries no cascading filters.
        /// Otherwise it keeps every key and maps each value. A null value gives empty strings, null
        /// cascade and tag values, and Timestamp -1.
        /// </summary>
        private static Dictionary<string, PageCascadingFilterDto>? BuildCascadingFilters(Dictionary<string, ReportPageCascadingFilterDto>? cascadingFilters)
        {
            if (cascadingFilters == null) { return null; }
            return cascadingFilters.ToDictionary(c => c.Key, c => new PageCascadingFilterDto()
            {
                FilterIdx = c.Value?.FilterIdx ?? string.Empty,
                Cascade = new Cascade()
                {
                    Type = c.Value?.Cascade.Type ?? string.Empty,
                    Name = c.Value?.Cascade.Name ?? string.Empty,
                    Value = c.Value?.Cascade.Value ?? null
                },
                FilterType = c.Value?.FilterType ?? string.Empty,
                Tag = new Tag()
                {
                    FilterLabel = c.Value?.Tag.FilterLabel ?? string.Empty,
                    FilterValue = c.Value?.Tag.FilterValue ?? null
                },
                Timestamp = c.Value?.Timestamp ?? -1
            });
        }

        /// <summary>
        /// Merges two JSON arrays of chart series keyed by chartId. Originals whose chartId appears
        /// in the new array are dropped, the rest keep their order, and all new items are appended.
        /// For example, original [{chartId:1},{chartId:2}] and new [{chartId:2}] give
        /// [{chartId:1},{new chartId:2}]. Blank input counts as an empty array.
        /// </summary>
        private static string MergeSeries(string newRef, string originalRef)
        {
            if (string.IsNullOrWhiteSpace(newRef))
            {
                newRef = "[]";
            }
            if (string.IsNullOrWhiteSpace(originalRef))
            {
                originalRef = "[]";
            }
            // The error handler marks deserialization errors as handled, so they do not throw out
            // of the merge.
            object[]? newArray = JsonConvert.DeserializeObject<object[]>(newRef, new JsonSerializerSettings
            {
                Error = (object? sender, Newtonsoft.Json.Serialization.ErrorEventArgs error) => { error.ErrorContext.Handled = true; }
            });
            object[]? originalArray = JsonConvert.DeserializeObject<object[]>(originalRef, new JsonSerializerSettings
            {
                Error = (object? sender, Newtonsoft.Json.Serialization.ErrorEventArgs error) => { error.ErrorContext.Handled = true; }
            });
            List<object> items = new();
            // chartId is read dynamically from each element, so elements are matched by that
            // property alone and their other content is ignored.
            items.AddRange(originalArray!.Where(r => newArray!.Select(l => ((dynamic)l).chartId).ToList().Contains(((dynamic)r).chartId) == false));
            items.AddRange(newArray!);
            return JsonConvert.SerializeObject(items);
        }
    }
}
