/*
 * Reads, creates, updates, deletes and bulk-upgrades reports stored in the SQL Server Report
 * table, with each method opening its own SqlConnection from the stored connection string.
 * GetAllReports, GetReport and GetReports turn each row into a Report through ParseReport and skip
 * rows whose JSON fails to parse. GetAllReports and GetReports also keep only the reports that
 * HasPermissionsForReport allows. CreateReport and UpdateReport call stored procedures and then
 * return the stored row through GetReport. The upgrade path reads raw rows with
 * GetUpgradeableReports, converts definitions through UpgradeDashboard and GetUpgradedReport,
 * rewrites rows in place through UpdateReport, and bulk-copies the rest into session temp tables
 * for rpt_upgrade_reports. The only shared state is the dashboard configuration, which is loaded
 * once on first use.
 */
using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Reports.Utils;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.Db;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Utils;
using Dratavo.Utilities.Extensions;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Reports.Implementation
{
    internal partial class ReportsService(string connectionString, IConfigService configService, IReportsUtils reportsUtils) : IReportsService
    {
        /// <summary>
        /// No connection is kept between calls; every public method builds a new SqlConnection from
        /// this string and disposes it at the end of its scope.
        /// </summary>
        private readonly string mConnectionString = connectionString;
        private readonly IReportsUtils mReportsUtils = reportsUtils;
        private readonly IConfigService mConfigService = configService;
        /// <summary>
        /// The factory runs on the first mDashboardConfig.Value read in UpgradeDashboard, and its
        /// result is reused afterwards. With Lazy's default thread-safety mode, the factory runs
        /// once even under concurrent access, and an exception it throws is cached and rethrown on
        /// later reads. If the JSON deserializes to null, UpgradeDashboard throws
        /// ArgumentNullException.
        /// </summary>
        private readonly Lazy<DashboardConfig> mDashboardConfig = new(() => JsonSerializer.Deserialize<DashboardConfig>(configService.GetConfig(Guid.Empty), SerializerOptions));

        /// <summary>
        /// Returns every report the user may see. A report is skipped when its definition JSON
        /// cannot be parsed or when HasPermissionsForReport returns false for its own ProfileId,
        /// ProfileTypeId and BaselineId.
        /// </summary>
        public async Task<IEnumerable<Report>> GetAllReports(Guid currentUser)
        {
            using var con = new SqlConnection(mConnectionString);
            await con.OpenAsync();
            // The inner join drops reports whose CreatedBy has no Users row. The left join keeps
            // reports that were never updated, with null UpdatedByName.
            string query = "Select TR.*, TR.CreatedBy as CreatedById, TR.UpdatedBy as UpdatedById, U1.Name as CreatedByName, U2.Name as UpdatedByName from Report TR inner join Users U1 on TR.CreatedBy = U1.UserId left outer join Users U2 on TR.UpdatedBy = U2.UserId";
            using var cmd = new SqlCommand(query, con);
            List<Report> reports = [];
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // Only a JsonException is caught, so a bad definition costs just that row. Any
                    // other exception from parsing or the permission check ends the whole call.
                    try
                    {
                        // Parse the definition column into an Report object
                        var resultReport = await ParseReport(reader, currentUser);

                        // Check if the user has permissions for each report
                        var isAuthorized = await mReportsUtils.HasPermissionsForReport(currentUser, resultReport.ProfileId, resultReport.ProfileTypeId, resultReport.BaselineId);
                        if (isAuthorized)
                        {
                            reports.Add(resultReport);
                        }
                    }
                    catch (JsonException e)
                    {
                        Log.Warn(@"Report JsonException", e);
                    }
                }
            }
            await con.CloseAsync();
            return reports;
        }

        /// <summary>
        /// Unlike GetAllReports, this method makes no HasPermissionsForReport call; userId is
        /// passed only to ParseReport.
        /// </summary>
        public async Task<Report> GetReport(int reportId, Guid userId)
        {
            using var con = new SqlConnection(mConnectionString);
            await con.OpenAsync();
            string query = "Select TR.*, TR.CreatedBy as CreatedById, TR.UpdatedBy as UpdatedById, U1.Name as CreatedByName, U2.Name as UpdatedByName from Report TR inner join Users U1 on TR.CreatedBy = U1.UserId left outer join Users U2 on TR.UpdatedBy = U2.UserId where TR.Id = @Id";
            using var cmd = new SqlCommand(query, con);
            cmd.Parameters.AddWithValue("Id", reportId);
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    try
                    {
                        // Returns the first row that parses. A row that throws JsonException is
                        // logged, and the loop moves on to the next row.
                        return await ParseReport(reader, userId);
                    }
                    catch (JsonException e)
                    {
                        Log.Warn(@"Report JsonException", e);
                    }
                }
            }
            await con.CloseAsync();
            // Reached when no row has this Id or no row parsed. CreateReport and UpdateReport pass
            // this null straight back to their callers.
            return null!;
        }

        /// <summary>
        /// Re-points a Custom report definition at the live dashboard configuration. It resolves
        /// the saved app and page ids to live entries, maps each chart element onto a live chart
        /// id, and rebuilds the page, child page and data request sections on the result.
        /// </summary>
        private OIReportDefinition UpgradeDashboard(OIReportDefinition definition)
        {
            var dashboardConfig = mDashboardConfig.Value;
            ArgumentNullException.ThrowIfNull(dashboardConfig);

            var childId = definition.ChildPageConfig?.Page?.BaselineId;
            // A child page is present only when its BaselineId is non-empty; that BaselineId is
            // then used as the app id of the child app.
            var hasChild = !childId.IsNullOrEmpty();

            // An AppConfig or PageConfig id with no live match makes the method throw
            // ArgumentNullException, which ends the upgrade of this report.
            var liveAppConfig = dashboardConfig.Apps.Where(x => x.Id == definition.AppConfig!.Id).FirstOrDefault();
            ArgumentNullException.ThrowIfNull(liveAppConfig, nameof(liveAppConfig));

            var livePageConfig = liveAppConfig.Pages.Where(x => x.Id == definition.PageConfig!.Id).FirstOrDefault();
            ArgumentNullException.ThrowIfNull(livePageConfig, nameof(livePageConfig));

            // liveCharts is the pool for chart-element lookup and gets the child page charts
            // appended below. liveDrqCharts is the pool for data-request name lookup and is
            // replaced by the child page charts alone when a child exists.
            var liveCharts = livePageConfig.Charts.ToList();
            var liveDrqCharts = livePageConfig.Charts.ToList();

            DashboardAppConfig? liveChildAppConfig = null;
            DashboardPageConfig? liveChildPageConfig = null;

            // Keeps only filters whose Key differs from their DataRequestKey and re-keys them by
            // Key. For example, {"a": Key "region", DataRequestKey "r1"} and {"b": Key "os",
            // DataRequestKey "os"} give {"region": ...}. Two kept entries with the same Key make
            // ToDictionary throw.
            Dictionary<string, ReportPageCascadingFilterDto> cascadingFilters = definition.DataRequest.CascadingFilters.Where(x => x.Value.Key != x.Value.DataRequestKey).ToDictionary(x => x.Value.Key, x => x.Value);
            if (hasChild)
            {
                liveChildAppConfig = dashboardConfig.Apps.FirstOrDefault(x => x.Id == childId);
                ArgumentNullException.ThrowIfNull(liveChildAppConfig, nameof(liveChildAppConfig));

                liveChildPageConfig = liveChildAppConfig!.Pages.FirstOrDefault(x => x.Id == definition.ChildPageConfig!.Page!.Id);
                ArgumentNullException.ThrowIfNull(liveChildPageConfig, nameof(liveChildPageConfig));

                liveDrqCharts = liveChildPageConfig!.Charts.ToList();
                liveCharts.AddRange(liveChildPageConfig!.Charts);
            }

            // Only elements with an empty ChartType are carried over; all others are dropped from
            // the upgraded definition. Each element takes the id of the live chart found by
            // GetChartById, or otherwise by GetMatchingChartConfig on its ChartFormat.
            var charts = definition.Charts.Where(x => string.IsNullOrEmpty(x.ChartType)).Select(chartEle =>
            {
                var id = chartEle.Id;
                var chartConfig = GetChartById(liveCharts, id) ??
                                  GetMatchingChartConfig(liveCharts, chartEle.ChartFormat);
                // Replace rewrites every occurrence of "url" in Type, so "url" becomes "img" and
                // "urlList" becomes "imgList"; a null Type stays null.
                return new ReportElementBase
                {
                    Id = chartConfig.Id,
                    Name = chartEle.Name,
                    Type = chartEle.Type?.Replace("url", "img"),
                    Pos = chartEle.Pos,
                    Data = chartEle.Data,
                    Rids = chartEle.Rids,
                    ChartFormat = chartEle.ChartFormat,
                    ReportHasPDF = chartEle.ReportHasPDF,
                    ReportHasCSV = chartEle.ReportHasCSV
                };
            }).ToArray();
            // Captured before the with-expression rebinds definition. Only data-request charts
            // with no filters survive, and each gets the id of the live chart whose Name matches
            // its old ChartId case-insensitively, or null when none matches.
            var newDataChartConfigs = definition.DataRequest.Charts;
            // Each with-expression yields a modified copy of a record. ChildPageConfig is set to
            // null when there is no child, and the same cascadingFilters dictionary is put on the
            // page, the child page and the data request.
            definition = definition with
            {
                ChildPageConfig = !hasChild ? null : definition.ChildPageConfig! with
                {
                    Page = definition.ChildPageConfig.Page! with
                    {
                        Id = liveChildPageConfig?.Id,
                        CascadingFilters = cascadingFilters
                    },
                    Params = definition.ChildPageConfig.Params! with
                    {
                        // In the child Params, AppId and TabId point at the live child app and
                        // page, while PageId points at the live parent page.
                        AppId = liveChildAppConfig?.Id,
                        TabId = liveChildPageConfig?.Id,
                        PageId = livePageConfig.Id
                    }
                },
                PageConfig = definition.PageConfig! with
                {
                    Id = livePageConfig.Id,
                    CascadingFilters = cascadingFilters
                },
                Charts = charts,
                AppConfig = definition.AppConfig! with
                {
                    Id = liveAppConfig.Id
                },
                DataRequest = definition.DataRequest with
                {
                    Charts = newDataChartConfigs
                    .Where(uniqueDrqCharts => uniqueDrqCharts.Filters.Count == 0)
                    .Select(duplicateDrq => new DataRequestChartFilter()
                    {
                        DataConfigId = duplicateDrq.DataConfigId,
                        ChartId = GetChartByName(liveDrqCharts, duplicateDrq)?.Id,
                        Filters = duplicateDrq.Filters
                    }).ToList(),
                    CascadingFilters = cascadingFilters
                }
            };
            return definition;
        }

        /// <summary>
        /// The data-request chart's ChartId holds a chart name here, compared ignoring case with
        /// the live chart Name. The method returns null when no chart matches.
        /// </summary>
        private static DashChartConfig? GetChartByName(IEnumerable<DashChartConfig> liveCharts, DataRequestChartFilter drqChart)
        {
            return liveCharts.FirstOrDefault(x => x.Name.Equals(drqChart.ChartId, StringComparison.OrdinalIgnoreCase), null);
        }

        /// <summary>
        /// Sets the report-level PDF and CSV flags from the chart elements with an empty Type. A
        /// flag is true when at least one such element has it set to true; null counts as false.
        /// With no such elements, both flags are false.
        /// </summary>
        private static Report PostProcessing(Report report)
        {
            var chartEles = report.Definition.Charts.Where(x => string.IsNullOrEmpty(x.Type)).ToList();
            report = report with
            {
                ReportHasPDF = chartEles.Any(x => x.ReportHasPDF == true),
                ReportHasCSV = chartEles.Any(x => x.ReportHasCSV == true)
            };
            return report;
        }

        /// <summary>
        /// Inserts through rpt_CreateReport and then reloads the row with GetReport, so the result
        /// carries database-assigned values such as the id and the creator name.
        /// </summary>
        public async Task<Report> CreateReport(Report reportin, Guid createdBy)
        {
            ArgumentNullException.ThrowIfNull(reportin);

            var report = reportin with { CreatedOn = DateTime.Now };

            // An empty or null ShortLink is stored as the literal "deprecated".
            if (string.IsNullOrEmpty(report.ShortLink))
            {
                report = report with { ShortLink = @"deprecated" };
            }

            await using var con = new SqlConnection(mConnectionString);
            await con.OpenAsync();
            var serializedDefinition = SerializeReportDefinition(report.Definition);
            await using var cmd = new SqlCommand("rpt_CreateReport", con);
            cmd.CommandType = CommandType.StoredProcedure;
            // An empty Description falls back to the report Name.
            cmd.Parameters.AddWithValue("Description", string.IsNullOrEmpty(report.Description) ? report.Name : report.Description);
            cmd.Parameters.AddWithValue("Definition", serializedDefinition);
            cmd.Parameters.AddWithValue("ShortLink", report.ShortLink);
            cmd.Parameters.AddWithValue("ProfileId", report.ProfileId);
            cmd.Parameters.AddWithValue("ProfileTypeId", report.ProfileTypeId);
            cmd.Parameters.AddWithValue("ReportTypeId", report.ReportType);
            cmd.Parameters.AddWithValue("BaselineId", report.BaselineId);
            cmd.Parameters.AddWithValue("Name", report.Name);
            cmd.Parameters.AddWithValue("CreatedBy", createdBy);
            cmd.Parameters.AddWithValue("CreatedOn", report.CreatedOn);
            try
            {
                var reportId = await cmd.ExecuteScalarAsync();
                // The scalar is unboxed as decimal and then narrowed, so a returned 42m becomes Id
                // 42. A non-decimal or null scalar throws, and that exception propagates through
                // the generic catch.
                report = report with { Id = decimal.ToInt32((decimal)reportId!) };
            }
            catch (SqlException ex)
            {
                // This one error number is rethrown as InvalidInputException naming the report;
                // every other SqlException propagates unchanged.
                if (ex.Number is 100400)
                {
                    throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, @"Name {0} already exists for current profile and dashboard", report.Name));
                }

                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            await con.CloseAsync();
            // The reload passes createdBy as the viewing user, and its result is null if the new
            // row cannot be parsed.
            return await GetReport(report.Id, createdBy);
        }

        /// <summary>
        /// Reads every report row as raw ReportDBModel values, with no JSON parsing and no
        /// permission check, as input for RebuildReport and UpgradeReport.
        /// </summary>
        public async Task<ReportDBModel[]> GetUpgradeableReports()
        {
            List<ReportDBModel> dbModel = [];

            using var con = new SqlConnection(mConnectionString);
            await con.OpenAsync();
            string query = "Select TR.*, TR.CreatedBy as CreatedById, TR.UpdatedBy as UpdatedById, U1.Name as CreatedByName, U2.Name as UpdatedByName from Report TR inner join Users U1 on TR.CreatedBy = U1.UserId left outer join Users U2 on TR.UpdatedBy = U2.UserId";
            using var cmd = new SqlCommand(query, con);
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // Id, ReportTypeId and CreatedById use hard casts and throw on a database
                    // null. The "as" casts turn a database null into null instead.
                    dbModel.Add(new ReportDBModel(
                       id: (int)reader[@"Id"],
                       description: (reader[@"Description"] as string)!,
                       definition: (reader[@"Definition"] as string)!,
                       name: (reader[@"Name"] as string)!,
                       shortLink: (reader[@"ShortLink"] as string)!,
                       profileId: reader[@"ProfileId"] as int?,
                       profileTypeId: reader[@"ProfileTypeId"] as ProfileType?,
                       baselineId: (reader[@"BaselineId"] as string)!,
                       connectionName: (reader[@"ConnectionName"] as string)!,
                       osId: (reader[@"OsId"] as string)!,
                       reportType: (ReportType)reader[@"ReportTypeId"],
                       createdOn: reader[@"CreatedOn"] as DateTime?,
                       updatedOn: reader[@"UpdatedOn"] as DateTime?,
                       createdBy: (Guid)reader[@"CreatedById"],
                       createdByName: (reader[@"CreatedByName"] as string)!,
                       updatedBy: reader[@"UpdatedById"] as Guid?,
                       updatedByName: reader[@"UpdatedByName"] as string
                   ));
                }
            }
            await con.CloseAsync();

            return [.. dbModel];
        }

        /// <summary>
        /// The work is synchronous and the result is wrapped with Task.FromResult. Only Custom
        /// reports go through UpgradeDashboard; other types keep their deserialized definition as
        /// stored.
        /// </summary>
        public Task<Report> RebuildReport(ReportDBModel model)
        {
            ArgumentNullException.ThrowIfNull(model);
            var definition = DeserializeReportDefinition(model.Definition);
            var upgradedDefinition = model.ReportType == ReportType.Custom ? UpgradeDashboard(definition) : definition;

            // Updated is set only when UpdatedBy has a value. PostProcessing then derives the
            // report-level PDF and CSV flags from the rebuilt definition.
            return Task.FromResult(PostProcessing(new()
            {
                ProfileId = model.ProfileId,
                ProfileTypeId = model.ProfileTypeId,
                ReportType = model.ReportType,
                BaselineId = model.BaselineId,
                ShortLink = model.ShortLink!,
                Description = model.Description,
                Name = model.Name,
                Id = model.Id,
                CreatedOn = model.CreatedOn,
                UpdatedOn = model.UpdatedOn,
                Created = new(model.CreatedBy, model.CreatedByName),
                Updated = model.UpdatedBy is not null ? new(model.UpdatedBy!.Value, model.UpdatedByName) : null,
                Definition = upgradedDefinition,
                OsId = model.OsId,
                ConnectionName = model.ConnectionName,
                ActiveSchedules = model.ActiveSchedules,
            }));
        }

        /// <summary>
        /// Writes through rpt_UpdateReport and then reloads the row. reportId must be an
        /// invariant-culture integer string such as "42", because int.Parse runs only after the
        /// update has executed.
        /// </summary>
        public async Task<Report> UpdateReport(string reportId, Report updatedReport, Guid updatedBy)
        {
            ArgumentNullException.ThrowIfNull(updatedReport);

            // UpdatedOn is stamped in UTC, overriding any value the caller supplied.
            updatedReport = updatedReport with { UpdatedOn = DateTime.UtcNow };
            try
            {
                await using var con = new SqlConnection(mConnectionString);
                await con.OpenAsync();
                // The definition is serialized with JsonSerializer and SerializerOptions here,
                // whereas CreateReport goes through SerializeReportDefinition.
                var serializedDefinition = JsonSerializer.Serialize(updatedReport.Definition, SerializerOptions);
                await using var cmd = new SqlCommand("rpt_UpdateReport", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("Id", reportId);
                cmd.Parameters.AddWithValue("Definition", serializedDefinition);
                cmd.Parameters.AddWithValue("Name", updatedReport.Name);
                cmd.Parameters.AddWithValue("UpdatedBy", updatedBy);
                cmd.Parameters.AddWithValue("UpdatedOn", updatedReport.UpdatedOn);
                cmd.Parameters.AddWithValue("ProfileId", updatedReport.ProfileId!);
                cmd.Parameters.AddWithValue("ProfileTypeId", updatedReport.ProfileTypeId!);
                cmd.Parameters.AddWithValue("ReportTypeId", updatedReport.ReportType);
                await cmd.ExecuteNonQueryAsync();
                await con.CloseAsync();
            }
            catch (Exception ex)
            {
                // The exception is printed and rethrown unchanged, so callers still see the
                // original failure.
                Console.WriteLine(ex.ToString());
                throw;
            }

            return await GetReport(int.Parse(reportId, NumberFormatInfo.InvariantInfo), updatedBy);
        }

        /// <summary>
        /// Fetches reports through rpt_FetchReports using the filter's profile and baseline values,
        /// then keeps those the user is permitted to see.
        /// </summary>
        public async Task<IEnumerable<Report>> GetReports(FilterModel filter, Guid userId)
        {
            ArgumentNullException.ThrowIfNull(filter);
            List<Report> result = [];
            await using var con = new SqlConnection(mConnectionString);
            await con.OpenAsync();
            await using var cmd = new SqlCommand("rpt_FetchReports", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("ProfileId", filter.ProfileId!);
            cmd.Parameters.AddWithValue("ProfileTypeId", filter.ProfileTypeId!);
            cmd.Parameters.AddWithValue("BaselineId", filter.BaselineId!);
            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    try
                    {
                        var resultReport = await ParseReport(reader, userId);
                        var profileId = resultReport.ProfileId;
                        var profileTypeId = resultReport.ProfileTypeId;
                        var baselineId = resultReport.BaselineId;
                        // When the definition has a child page, the permission check uses the
                        // child page's BaselineId in place of the report's own. For example, a
                        // report with baseline "P" and child page baseline "C" is checked against
                        // "C".
                        if (resultReport.Definition.ChildPageConfig?.Page is not null)
                        {
                            baselineId = resultReport.Definition.ChildPageConfig.Page.BaselineId;
                        }

                        var isAuthorized = await mReportsUtils.HasPermissionsForReport(userId, profileId, profileTypeId, baselineId);
                        if (isAuthorized)
                        {
                            result.Add(resultReport);
                        }
                    }
                    catch (JsonException e)
                    {
                        Log.Warn(@"Report JsonException", e);
                    }
                }
            }
            await con.CloseAsync();
            return result;
        }

        /// <summary>
        /// Returns true whenever the procedure runs without throwing; it does not report whether a
        /// row existed. Exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> DeleteReport(int reportId)
        {
            await using var con = new SqlConnection(mConnectionString);
            await con.OpenAsync();
            await using var deleteCmd = new SqlCommand("rpt_DeleteReport", con);
            deleteCmd.CommandType = CommandType.StoredProcedure;
            deleteCmd.Parameters.AddWithValue("Id", reportId);
            await deleteCmd.ExecuteNonQueryAsync();
            await con.CloseAsync();
            return true;
        }

        /// <summary>
        /// Converts a batch of raw reports. Standard reports with a BaselineId are rewritten in
        /// place. All other reports are also updated in place, and are queued as new rows plus
        /// old-to-new id mappings that are bulk-copied and handed to rpt_upgrade_reports.
        /// </summary>
        public async Task UpgradeReport(ReportDBModel[] reports, Guid updatedBy)
        {
            // The column order must match #CUST_TEMP_REPT, because SqlBulkCopy without
            // ColumnMappings maps columns by ordinal.
            using var table = new DataTable();
            table.Columns.AddRange([
                new DataColumn(@"Id", typeof(int)),
                new DataColumn(@"OldReportId", typeof(int)),
                new DataColumn(@"Description", typeof(string)),
                new DataColumn(@"Definition", typeof(string)),
                new DataColumn(@"ShortLink", typeof(string)),
                new DataColumn(@"ProfileId", typeof(int)),
                new DataColumn(@"ProfileTypeId", typeof(ProfileType)),
                new DataColumn(@"ReportTypeId", typeof(ReportType)),
                new DataColumn(@"BaselineId", typeof(string)),
                new DataColumn(@"Name", typeof(string)),
                new DataColumn(@"OsId", typeof(string)),
                new DataColumn(@"ConnectionName",typeof(string))
            ]);

            // Links each old report id to the batch-local id in the first table, together with the
            // creator and the updating user; it is bulk-copied into #CUST_MAP_REPT.
            using var rptTable = new DataTable();
            rptTable.Columns.AddRange([
                new DataColumn(@"OldReportId", typeof(int)),
                new DataColumn(@"NewReportId", typeof(int)),
                new DataColumn(@"CreatedBy", typeof(Guid)),
                new DataColumn(@"UpdatedBy", typeof(Guid)),
            ]);
            // Filled both here and in GetUpgradedReport with the id, name, baseline, profile and
            // creator name of converted reports.
            using var noUpgradeReportsDt = new DataTable();
            noUpgradeReportsDt.Columns.AddRange([
                new DataColumn(@"Id", typeof(int)),
                new DataColumn(@"Name",typeof(string)),
                new DataColumn(@"OldBaselineId",typeof(string)),
                new DataColumn(@"OldProfileId", typeof(int)),
                new DataColumn(@"CreatedByName",typeof(string))
            ]);
            // Batch-local ids start at 1 and grow by one per queued row, so the first queued
            // report gets 1 and the second gets 2; they are not database ids.
            var reportIdentity = 1;

            // Shared with GetUpgradedReport for the whole batch, so repeated report names get
            // numbered suffixes across the loop.
            Dictionary<string, int> nameCount = [];

            foreach (var report in reports)
            {
                var upgradedDefinition = new OIReportDefinition();
                var upgradedBaselineId = "unknown";


                // Standard reports with a BaselineId are handled entirely in this branch and
                // always continue, so they never reach the bulk tables.
                if (report.ReportType == ReportType.Standard && !string.IsNullOrEmpty(report.BaselineId))
                {
                    (var exitLoop, upgradedDefinition, upgradedBaselineId, var name)
                        = await GetUpgradedReport(report, upgradedDefinition, upgradedBaselineId, nameCount, noUpgradeReportsDt);

                    if (exitLoop)
                    {
                        continue;
                    }

                    // The rewritten definition is stored as JSON, and the baseline and name come
                    // from GetUpgradedReport.
                    var upgradedReport = report with
                    {
                        Definition = JsonSerializer.Serialize(upgradedDefinition, SerializerOptions),
                        ReportType = report.ReportType,
                        BaselineId = upgradedBaselineId!,
                        OsId = report.OsId,
                        ConnectionName = report.ConnectionName,
                        Name = name
                    };

                    await UpdateReport((report.Id).ToString(NumberFormatInfo.InvariantInfo), upgradedReport, updatedBy);
                    noUpgradeReportsDt.Rows.Add(
                        report.Id,
                        upgradedReport.Name,
                        upgradedBaselineId,
                        upgradedReport.ProfileId,
                        upgradedReport.CreatedByName
                    );
                    continue;
                }

                // Reports of other types and Standard reports with an empty BaselineId reach this
                // point.
                string connectionName = @"TBITS";
                var currentReport = report;
                // Custom reports are moved to the System profile type, lose their OsId, take the
                // fixed connection name, and get " Test" appended to their name; their baseline
                // becomes the upgraded AppConfig id.
                if (report.ReportType == ReportType.Custom)
                {
                    upgradedDefinition = UpgradeDashboard(DeserializeReportDefinition(report.Definition));

                    currentReport = report with
                    {
                        ProfileType = ProfileType.System,
                        ProfileName = string.Empty,
                        OsId = null,
                        ConnectionName = connectionName
                    };

                    currentReport = currentReport with
                    {
                        Name = $"{report.Name} Test"
                    };
                    upgradedBaselineId = upgradedDefinition.AppConfig!.Id;
                }

                // Only Standard reports with an empty or null BaselineId arrive here, because
                // every other Standard report continued above.
                if (report.ReportType == ReportType.Standard)
                {
                    (var exitLoop, upgradedDefinition, upgradedBaselineId, var _)
                        = await GetUpgradedReport(report, upgradedDefinition, upgradedBaselineId, nameCount, noUpgradeReportsDt);

                    if (exitLoop)
                    {
                        continue;
                    }

                    // Sets CanUpdate to false on the upgraded Standard definition before it is
                    // queued.
                    upgradedDefinition = upgradedDefinition with { CanUpdate = false };
                }

                // Id takes the batch-local number and OldReportId the real id. ShortLink must fit
                // NVARCHAR(10), and the other strings must also fit their temp-table widths.
                table.Rows.Add(
                   reportIdentity,
                   report.Id,
                   report.Description,
                   JsonSerializer.Serialize(upgradedDefinition, SerializerOptions),
                   report.ShortLink,
                   report.ProfileId,
                   report.ProfileTypeId,
                   report.ReportType,
                   upgradedBaselineId,
                   currentReport.Name,
                   currentReport.OsId,
                   currentReport.ConnectionName
               );

                currentReport = currentReport with
                {
                    ReportType = report.ReportType,
                    BaselineId = upgradedBaselineId!,
                    OsId = currentReport.OsId,
                    ConnectionName = currentReport.ConnectionName
                };

                rptTable.Rows.Add(
                    report.Id,
                    reportIdentity,
                    report.CreatedBy,
                    updatedBy
                );

                reportIdentity++;
                // The original row is also updated in place under its old id, using
                // currentReport's name, baseline, OsId and connection name.
                await UpdateReport((report.Id).ToString(NumberFormatInfo.InvariantInfo), currentReport, updatedBy);
            }

            // The bulk step is skipped when nothing was queued. The two CREATE TABLE commands,
            // both bulk copies and the procedure must run on this single connection, because
            // #-prefixed temp tables exist only in the session that created them.
            if (table.Rows.Count > 0)
            {
                using var connection = new SqlConnection(mConnectionString);
                await connection.OpenAsync();

                var createUpgradedReportCreationTable = @"
               CREATE TABLE #CUST_TEMP_REPT (
		            [Id]                INT,
		            [OldReportId]       INT,
		            [Description] 	    NVARCHAR(MAX),
		            [Definition]		NVARCHAR(MAX),
		            [ShortLink]         NVARCHAR(10),
		            [ProfileId]         INT,
		            [ProfileTypeId]     TINYINT,
		            [ReportTypeId]      TINYINT,
                    [BaselineId]        NVARCHAR(50),
		            [Name]              NVARCHAR(500),
                    [OsId]               NVARCHAR(100),
                    [ConnectionName]          NVARCHAR(500)
                ); ";

                using var upgradeTableCmd = new SqlCommand(createUpgradedReportCreationTable, connection);
                await upgradeTableCmd.ExecuteNonQueryAsync();
                using var reportTableData = new SqlBulkCopy(connection);
                reportTableData.DestinationTableName = "#CUST_TEMP_REPT";
                await reportTableData.WriteToServerAsync(table);

                var createMapReportCreationTable = @"
               CREATE TABLE #CUST_MAP_REPT (
		            [OldReportId]         INT,
		            [NewReportId]         INT,
		            [CreatedBy]           UNIQUEIDENTIFIER,
                    [UpdatedBy]           UNIQUEIDENTIFIER
                ); ";

                using var mapTableCmd = new SqlCommand(createMapReportCreationTable, connection);
                await mapTableCmd.ExecuteNonQueryAsync();
                using var mapBulkCopy = new SqlBulkCopy(connection);
                mapBulkCopy.DestinationTableName = "#CUST_MAP_REPT";
                await mapBulkCopy.WriteToServerAsync(rptTable);
                // The procedure reads #CUST_TEMP_REPT and #CUST_MAP_REPT from the session and
                // receives the old and new baseline ids from AuthConstants.
                string upgradeScript = "rpt_upgrade_reports";
                using var customCommand = new SqlCommand(upgradeScript, connection)
                {
                    CommandType = CommandType.StoredProcedure
                };
                customCommand.Parameters.AddWithValue("OldBaselineId", AuthConstants.OldBaselineId);
                customCommand.Parameters.AddWithValue("NewBaselineId", AuthConstants.NewBaselineId);
                await customCommand.ExecuteNonQueryAsync();
                await connection.CloseAsync();
            }
        }

        /// <summary>
        /// Produces the upgraded definition, baseline and name for one Standard report. When its
        /// BaselineId is not in Constants.BaselineMappings, it returns the deserialized definition,
        /// the original baseline and the original name unchanged.
        /// </summary>
        private async Task<(bool, OIReportDefinition upgradedDefinition, string? upgradedBaselineId, string name)> GetUpgradedReport(ReportDBModel report,
               OIReportDefinition upgradedDefinition,
               string? upgradedBaselineId,
               Dictionary<string, int> nameCount,
               DataTable nonUpgradeReportsDt)
        {
            string name = report.Name;

            // The definition and baseline parameters are overwritten at once, so the values passed
            // in by the caller are not used.
            upgradedDefinition = DeserializeReportDefinition(report.Definition);
            upgradedBaselineId = report.BaselineId;

            if (upgradedBaselineId is not null && Constants.BaselineMappings.TryGetValue(upgradedBaselineId, out var baseline))
            {
                // A Standard report whose mapped baseline has a different report type is converted
                // into a Custom dashboard report instead of having its charts remapped.
                if (report.ReportType == ReportType.Standard && baseline.ReportType != report.ReportType)
                {
                    // The setting update is awaited, so its failures stop the conversion here. A
                    // null ProfileId throws InvalidInputException before the call is made.
                    await mReportsUtils.UpdateCustomReportSetting(name: report.Name,
                                                              profileId: report.ProfileId ?? throw new InvalidInputException(@"profileId cannot be null."),
                                                              baselineId: report.BaselineId!,
                                                              isPinnedToDashboard: false);

                    report = report with { ReportType = ReportType.Custom, OsId = null, ConnectionName = @"TBITS" };
                    Log.Warn($"This Report '{report.Name}' is not a Supported report anymore");
                    // Example names: the first "Sales" becomes "Sales BAD", and a second "Sales"
                    // in the batch becomes "Sales Test 2", because the count for "Sales Test" is
                    // then 2.
                    name = $"{report.Name} BAD";
                    upgradedDefinition = UpgradeDashboard(DeserializeReportDefinition(report.Definition));
                    // The baseline is replaced with AuthConstants.OldBaselineId, while the row
                    // added below still records the report's original BaselineId.
                    upgradedBaselineId = AuthConstants.OldBaselineId;

                    nameCount.TryGetValue($"{report.Name} Test", out int currentTestNameCount);
                    nameCount[$"{report.Name} Test"] = currentTestNameCount + 1;
                    currentTestNameCount = nameCount[$"{report.Name} Test"];

                    if (currentTestNameCount > 1)
                    {
                        name = $"{report.Name} Test {currentTestNameCount}";
                    }

                    // ProfileTypeId!.Value throws InvalidOperationException when ProfileTypeId is
                    // null. ProfileId was already checked for null above.
                    reportsUtils.AddDashboardsToCustomReport(report.ProfileId!.Value,
                                                      report.ProfileTypeId!.Value,
                                                      name,
                                                      upgradedDefinition);
                    nonUpgradeReportsDt.Rows.Add(
                            report.Id,
                            report.Name,
                            report.BaselineId,
                            report.ProfileId,
                            report.CreatedByName
                    );
                    return (false, upgradedDefinition, upgradedBaselineId, name);
                }

                Dictionary<string, ChartConfig> liveCharts;
                // Live charts for OS-format baselines come from the OS chart config. All other
                // baselines are read through the report's named database connection.
                if (baseline.PathFormat == OIPathFormat.OS)
                {
                    liveCharts = mConfigService.GetOSChartConfig(
                        id: baseline.Id,
                        expand: true)
                        .SelectMany(x => x.Value).ToDictionary(x => x.Id, x => x);
                }
                else
                {
                    var connectionString = mConfigService.GetDBConnectionStringByName(report.ConnectionName!);
                    var multiDBProvider = new MultiDatabaseProvider(connectionString);
                    // Initialization runs on each call of this branch before GetInstance, and the
                    // resulting instance's HostFacts.ServerName selects the server whose charts
                    // are read.
                    Initiator.PerformInitialization(new MachineInfo { MacAddress = @"A", BranchCode = @"B", MachineCode = @"C", OsVersion = @"D" }, mConfigService, multiDBProvider, $"A-B-C-D: ReportService/{Environment.Version}");
                    var instance = Implementation.GetInstance();

                    liveCharts = instance.GetChartConfig(
                        serverName: instance.HostFacts!.ServerName!,
                        baselineId: baseline.Id,
                        expand: true)
                        .SelectMany(x => x.Value).ToDictionary(x => x.Id, x => x);
                }

                // Unlike UpgradeDashboard, every chart element is kept here. Each element is
                // matched by id first and then by ChartFormat against the live charts.
                // ToDictionary above throws if two live charts share an id.
                var charts = upgradedDefinition.Charts.Select(chartEle =>
                {
                    var id = chartEle.Id;
                    var chartConfig = GetChartById(liveCharts.Values, id) ??
                                                GetMatchingChartConfig(liveCharts.Values, chartEle.ChartFormat);

                    return new ReportElementBase
                    {
                        Id = chartConfig.Id,
                        Name = chartEle.Name,
                        Type = chartEle.Type?.Replace("url", "img"),
                        Pos = chartEle.Pos,
                        Data = chartEle.Data,
                        Rids = chartEle.Rids,
                        ChartFormat = chartEle.ChartFormat,
                        ReportHasPDF = chartEle.ReportHasPDF,
                        ReportHasCSV = chartEle.ReportHasCSV
                    };
                }).ToArray();

                // PageConfig and ChildPageConfig are cleared, and AppConfig and the data request
                // are carried over as they were.
                upgradedDefinition = upgradedDefinition with
                {
                    AppConfig = upgradedDefinition.AppConfig!,
                    PageConfig = null,
                    Charts = charts,
                    ChildPageConfig = null,
                    DataRequest = upgradedDefinition.DataRequest with
                    {
                        Charts = upgradedDefinition.DataRequest.Charts,
                        CascadingFilters = upgradedDefinition.DataRequest.CascadingFilters!
                    }
                };

                nameCount.TryGetValue(report.Name, out int currentNameCount);
                nameCount[report.Name] = currentNameCount + 1;
                currentNameCount = nameCount[report.Name];
                // Names are numbered per original name across the batch: the first "Sales" becomes
                // "Sales BAD", the second "Sales BAD 2", and the third "Sales BAD 3". The warning
                // is logged on every pass, including the first.
                name = (currentNameCount > 1) ? $"{report.Name} BAD {currentNameCount}" : $"{report.Name} BAD";
                Log.Warn($"There is a duplicate entry found in database '{report.Name}'");
            }

            return (false, upgradedDefinition!, upgradedBaselineId, name);
        }
    }
}
