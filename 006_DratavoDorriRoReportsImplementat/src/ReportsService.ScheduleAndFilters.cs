/*
 * Copies one report's schedule to another through a stored procedure, and tidies the chart filters
 * for three fixed baseline chart ids. Missing MostLeast and TopN values are filled with defaults.
 * Any of those charts that no dashboard chart config references by baseline id (ignoring case) is
 * dropped from the data request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports.Implementation;

internal partial class ReportsService : IReportsService
{
    /// <summary>
    /// The returned task carries any failure, the rejected report id as well as the database call's.
    /// </summary>
    private async Task DuplicateSchedule(int reportId, int newReportId = -1)
    {
        Log.Debug("DuplicateSchedule");
        // -1 is the default value, so a call that omits newReportId throws before any connection
        // opens.
        if (newReportId == -1)
        {
            Log.Error("Can not create duplicate schedule due to invalid new reportId");
            throw new ApplicationException("Invalid report id");
        }

        await using var connection = new SqlConnection(ConnectionString);
        await connection.OpenAsync();

        await using var command = new SqlCommand("rpt_UpgradeDuplicateReportSchedule", connection);
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.Add(new SqlParameter("@ReportId", reportId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@NewReportId", newReportId) { SqlDbType = SqlDbType.Int });
        await command.ExecuteNonQueryAsync();
    }

    internal void CleanupChartFiltersMostLeastTopN(Report report)
    {
        // When the filter values are not provided, MostLeast defaults to 1 and TopN to 5
        const int DefaultTopNValue = 5;
        const int DefaultMostLeastValue = 1;
        List<string> defaultChartFilters = ["appCrashTrend1", "highestAppUsage1", "lowestAppUsage1"];

        // ToList iterates over a snapshot, so the RemoveAll below can change Charts without
        // breaking this loop.
        foreach (var dataRequestChart in report.Definition!.DataRequest!.Charts!.ToList())
        {
            // This match is case-sensitive, while the lookup against BaselineId below ignores
            // case.
            if (!defaultChartFilters.Contains(dataRequestChart.Id))
                continue;

            if (dataRequestChart!.Filters!.MostLeast == null)
                dataRequestChart!.Filters!.MostLeast = DefaultMostLeastValue;

            if (dataRequestChart!.Filters!.TopN == null)
                dataRequestChart!.Filters!.TopN = DefaultTopNValue;

            var dashChart = report.Definition!.DashChartConfigs.Find(c => dataRequestChart.Id.Equals(c.BaselineId, StringComparison.OrdinalIgnoreCase));

            if (dashChart != null)
                continue;

            // Every chart with this id is removed, including duplicates, and they still get their
            // defaults filled first.
            report.Definition!.DataRequest.Charts.RemoveAll(c => c.Id == dataRequestChart.Id);
        }
    }
}
