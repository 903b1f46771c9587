/*
 * Loads reports through stored procedures: one call returns every report the user may see, the
 * other returns one report by id. Each call opens its own connection, builds a Report from each
 * row with ReportDbReader, then copies it with extra columns set through a record `with`
 * expression.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Reports.Backup.Export.Scheduled.Contracts;
using Dratavo.DorriRo.Reports.Backup.Export.Scheduled.Protocol;
using Dratavo.DorriRo.Service.Account.RestApi;
using Dratavo.DorriRo.Service.Contracts.Backup;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Unity.Attributes;

namespace Dratavo.DorriRo.Reports.Implementation
{
    internal partial class ReportsService : IReportsService
    {
        public async Task<IEnumerable<Report>> FetchReports(Guid currentUser)
        {
            List<Report> allReports = [];
            await using var connection = new SqlConnection(m_ConnectionString);
            await connection.OpenAsync();
            await using var command = new SqlCommand("rpt_FetchAllReports", connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // A JsonException while reading one row is logged as a warning and only that row
                // is skipped, so the remaining reports are still returned.
                try
                {
                    var report = await ReportDbReader(reader, currentUser);
                    report = report with
                    {
                        ActiveSchedules = await reader.IsDBNullAsync("ActiveSchedules") ? 0 : reader.GetInt32("ActiveSchedules"),
                    };
                    var baselineId = report.BaselineId;
                    // When a child page config is present, permission is checked against the child
                    // page's baseline instead of the report's own BaselineId.
                    if (report.Definition.ChildPageConfig.IsNotNull())
                    {
                        baselineId = report.Definition.ChildPageConfig.Page.BaselineId;
                    }
                    // Reports that fail the permission check are dropped without any log entry.
                    if (await m_UserService.HasPermissionsForReport(currentUser, report.ProfileId, report.ProfileTypeId, baselineId))
                    {
                        allReports.Add(report);
                    }
                }
                catch (System.Text.Json.JsonException e)
                {
                    s_Logger.Warn("Report JsonException", e);
                }
            }

            return allReports;
        }

        public async Task<Report> GetReport(int reportId, Guid userId)
        {
            s_Logger.Debug("GetReport");
            Report? retrieveReport = null;
            await using var connection = new SqlConnection(m_ConnectionString);
            await connection.OpenAsync();
            await using (var command = new SqlCommand("rpt_FetchReport", connection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("Id", reportId);
                await using var reader = await command.ExecuteReaderAsync();
                // If the procedure returns more than one row, only the last one is kept.
                while (await reader.ReadAsync())
                {
                    var report = await ReportDbReader(reader, userId);
                    retrieveReport = report with
                    {
                        OsId = await reader.IsDBNullAsync("OsId") ? null : reader.GetByte("OsId"),
                        ProfileName = await reader.IsDBNullAsync(reader.GetOrdinal("ProfileName")) ? null : reader.GetString("ProfileName"),
                    };
                }
            }
            // If no row was read, this returns null. The `!` only silences the compiler warning,
            // so callers must still handle a null result.
            return retrieveReport!;
        }
    }
}
