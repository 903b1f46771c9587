/*
 * Rewrites stored report definitions in bulk. Each report's JSON is deserialized and passed
 * through UpgradeReport, unless its version is 26.1.0 or 26.1.1, then re-serialized into a row of
 * an in-memory table. Reports that UpgradeReport marks to skip are left out of that table. Ids
 * collected in the shared id table are deleted through rpt_DeleteReports before the remaining rows
 * are sent to rpt_UpgradeReport as a table-valued parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Reports.Implementation.Resources;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports.Implementation;

internal partial class ReportsService : IReportsService
{
    private async Task UpgradeReports(ReportDBModel[] reports, Guid updatedBy)
    {
        log.TraceBegin();

        ArgumentNullException.ThrowIfNull(reports, nameof(reports));

        //       ReportID, Definition, Name, UpdatedBy, UpdatedOn, BaselineID, Description, ProfileId, ProfileTypeId, Active
        var upgradedReports = new DataTable();
        var reportIds = new DataTable();
        reportIds.Columns.Add("Id", typeof(int));
        // Column order must match the positional values in Rows.Add below and the table type the
        // upgrade procedure receives. Adding, removing or reordering a column shifts values into
        // the wrong fields.
        upgradedReports.Columns.Add("Id", typeof(int));
        upgradedReports.Columns.Add("Definition", typeof(string));
        upgradedReports.Columns.Add("Name", typeof(string));
        upgradedReports.Columns.Add("UpdatedBy", typeof(string));
        upgradedReports.Columns.Add("UpdatedOn", typeof(DateTime));
        upgradedReports.Columns.Add("BaselineId", typeof(string));
        upgradedReports.Columns.Add("Description", typeof(string));
        upgradedReports.Columns.Add("ProfileId", typeof(int));
        upgradedReports.Columns.Add("ProfileTypeId", typeof(int));
        upgradedReports.Columns.Add("Active", typeof(bool));

        // The map is shared across all reports in this call and handed to UpgradeReport each time,
        // so whatever it records for one report is visible when later reports are upgraded.
        var filtersMap = new Dictionary<string, int>();

        foreach (var report in reports)
        {
            try
            {
                var def = JsonSerializer.Deserialize<OIReportDefinition>(report.Definition);

                var baselineId = report.BaselineId;
                var name = report.Name;

                // Reports already at 26.1.0 or 26.1.1 bypass the upgrade and are only
                // re-serialized. They still get a fresh UpdatedBy and UpdatedOn.
                if (report.Version != "26.1.0" && report.Version != "26.1.1")
                {
                    var (skip, upgraded, bId, rptName) = await this.UpgradeReport(report, def, baselineId, filtersMap, reportIds);
                    // A skipped report gets no row in upgradedReports, so its stored definition is
                    // not rewritten.
                    if (skip)
                    {
                        continue;
                    }

                    def = upgraded;
                    baselineId = bId;
                    name = rptName;
                }

                // A null name or baseline from the upgrade falls back to the stored value, and
                // Active is set to true for every written row.
                upgradedReports.Rows.Add(
                    report.Id,
                    JsonSerializer.Serialize(def),
                    name ?? report.Name,
                    updatedBy,
                    DateTime.UtcNow, // UpdatedOn
                    baselineId ?? report.BaselineId,
                    report.Description,
                    report.ProfileId,
                    report.ProfileTypeId,
                    true
                );
            }
            catch (Exception ex)
            {
                // Any failure, including unparseable JSON, drops only this report, and the loop
                // moves on to the next one.
                log.Error("Error processing report", ex);
            }
        }

        // Within this method, reportIds is filled only by UpgradeReport. Deletion runs before the
        // upgrade write, on its own connection, and a failure here is logged without stopping the
        // upgrade step.
        if (reportIds.Rows.Count > 0)
        {
            try
            {
                await using var connection = new SqlConnection(sqlConnectionString);

                await connection.OpenAsync();

                await using var cmd = new SqlCommand("rpt_DeleteReports", connection);

                cmd.CommandType = CommandType.StoredProcedure;

                // Add table parameter
                var sqlParam = new SqlParameter("@ReportIds", SqlDbType.Structured)
                {
                    Value = reportIds
                };

                // Add as parameter to command
                cmd.Parameters.Add(sqlParam);

                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                log.Error("Delete Reports SQL FAILED", ex);
            }
        }

        // Errors are logged and not rethrown, so callers cannot tell from this method whether the
        // rows were saved.
        if (upgradedReports.Rows.Count > 0)
        {
            try
            {
                await using var connection = new SqlConnection(sqlConnectionString);

                await connection.OpenAsync();

                await using var cmd = new SqlCommand("rpt_UpgradeReport", connection);

                cmd.CommandType = CommandType.StoredProcedure;

                // Add table parameter
                var sqlParam = new SqlParameter("@ReportData", SqlDbType.Structured)
                {
                    Value = upgradedReports,
                    TypeName = "dbo.UDT_UpgradeReportsTableType"
                };

                // Add as parameter to command
                cmd.Parameters.Add(sqlParam);

                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                log.Error("Report Upgrade SQL FAILED", ex);
            }
        }

        log.TraceEnd();
    }
}
