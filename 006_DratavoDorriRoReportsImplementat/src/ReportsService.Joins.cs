using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports.Implementation
{
    /// <summary>
    /// Joins ReportsService.cs to the other pieces: its logger and serializer options are those of
    /// ReportsService.DefinitionConversion.cs, and the live-chart lookups it calls.
    /// </summary>
    internal partial class ReportsService
    {
        private static JsonSerializerOptions SerializerOptions => s_serializerOptions;

        private static ILog Log => s_log;

        private string ConnectionString => mConnectionString;

        /// <summary>
        /// New table names of stored table settings (ReportsService.DefinitionConversion TransformCharts). The tree holds
        /// no such names, so both maps are empty.
        /// </summary>
        private static readonly Dictionary<string, string> AppTableColumnIdMap = [];

        private static readonly Dictionary<string, string> DeviceTableColumnIdMap = [];

        /// <summary>
        /// Builds the report of the reader's current row (the Report/Users join of the report queries).
        /// </summary>
        private Task<Report> ParseReport(SqlDataReader reader, Guid userId) => RebuildReport(new ReportDBModel(
            id: (int)reader[@"Id"],
            description: reader[@"Description"] as string,
            definition: reader[@"Definition"] as string,
            name: reader[@"Name"] as string,
            shortLink: reader[@"ShortLink"] as string,
            profileId: reader[@"ProfileId"] as int?,
            profileTypeId: reader[@"ProfileTypeId"] as ProfileType?,
            baselineId: reader[@"BaselineId"] as string,
            connectionName: reader[@"ConnectionName"] as string,
            osId: reader[@"OsId"] as string,
            reportType: (ReportType)reader[@"ReportTypeId"],
            createdOn: reader[@"CreatedOn"] as DateTime?,
            updatedOn: reader[@"UpdatedOn"] as DateTime?,
            createdBy: (Guid)reader[@"CreatedById"],
            createdByName: reader[@"CreatedByName"] as string,
            updatedBy: reader[@"UpdatedById"] as Guid?,
            updatedByName: reader[@"UpdatedByName"] as string));

        /// <summary>
        /// The upgrade saves stored rows: their definition is read back from its JSON.
        /// </summary>
        private Task<Report> UpdateReport(string reportId, ReportDBModel model, Guid updatedBy) => UpdateReport(reportId, new Report
        {
            Name = model.Name,
            ProfileId = model.ProfileId,
            ProfileTypeId = model.ProfileTypeId,
            ReportType = model.ReportType,
            Definition = DeserializeReportDefinition(model.Definition)
        }, updatedBy);

        private static T GetChartById<T>(IEnumerable<T> liveCharts, string id) where T : DashChartConfig
            => liveCharts.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The live chart of the element's chart format (the baseline chart it was drawn from).
        /// </summary>
        private static T GetMatchingChartConfig<T>(IEnumerable<T> liveCharts, string chartFormat) where T : DashChartConfig
            => liveCharts.FirstOrDefault(x => string.Equals(x.BaselineId, chartFormat, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The Insight engine instance that the last initialisation set up.
    /// </summary>
    internal static class Implementation
    {
        public static Service.Insight.DeviceAnalysis.Lib.Services.InsightInstance GetInstance()
            => Service.Insight.DeviceAnalysis.Lib.Services.Initiator.Instance;
    }
}
