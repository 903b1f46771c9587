/*
 * Reads the reports that a stored procedure marks as upgradeable and maps each result row to a
 * ReportDBModel. A connection is opened per call, the procedure runs with no parameters, and rows
 * are read one at a time into a list that is returned as an array.
 */
namespace Dratavo.DorriRo.Reports.Implementation;

using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;

internal partial class ReportsService : IReportsService
{
    /// <summary>
    /// Returns an empty array when the procedure yields no rows; the shown code never returns null
    /// despite the nullable return type.
    /// </summary>
    public async Task<ReportDBModel[]?> GetUpgradeableReports()
    {
        // Created before the try; an exception is rethrown, so no partial rows are returned.
        List<ReportDBModel> upgradeableReports = new();
        try
        {
            await using var sqlConnection = new SqlConnection(_sqlServerConnection);
            await sqlConnection.OpenAsync();
            // The command adds no parameters, so the procedure's own logic alone decides which
            // reports are returned.
            await using (var command = new SqlCommand("rpt_FetchUpgradeableReports", sqlConnection))
            {
                command.CommandType = CommandType.StoredProcedure;

                await using var reader = await command.ExecuteReaderAsync();
                // Rows are added in the order the procedure returns them; no sorting or
                // de-duplication happens here.
                while (await reader.ReadAsync())
                {
                    // Id, ShortLink, Name and CreatedBy are read without a null check, so a NULL
                    // in any of them throws and fails the whole call. CreatedBy and a non-null
                    // UpdatedBy must hold text that Guid.Parse accepts. A NULL CreatedOn becomes
                    // the server's local current time, a NULL UpdatedBy becomes Guid.Empty, and
                    // other NULL text columns become empty strings.
                    ReportDBModel customReport = new()
                    {
                        Id = reader.GetInt32(reader.GetOrdinal("Id")),
                        Definition = (await reader.IsDBNullAsync("Definition")) ? string.Empty : reader.GetString("Definition"),
                        Description = (await reader.IsDBNullAsync(reader.GetOrdinal("Description"))) ? string.Empty : reader.GetString(reader.GetOrdinal("Description")),
                        ShortLink = reader.GetString(reader.GetOrdinal("ShortLink")),
                        Url = (await reader.IsDBNullAsync(reader.GetOrdinal("Url"))) ? string.Empty : reader.GetString(reader.GetOrdinal("Url")),
                        Name = reader.GetString(reader.GetOrdinal("Name")),
                        ProfileId = (await reader.IsDBNullAsync(reader.GetOrdinal("ProfileId"))) ? null : reader.GetInt32(reader.GetOrdinal("ProfileId")),
                        ProfileTypeId = (await reader.IsDBNullAsync(reader.GetOrdinal("ProfileTypeId"))) ? null : (ProfileType)reader.GetInt32(reader.GetOrdinal("ProfileTypeId")),
                        BaselineId = (await reader.IsDBNullAsync(reader.GetOrdinal("BaselineId"))) ? null : reader.GetString(reader.GetOrdinal("BaselineId")),
                        CreatedBy = Guid.Parse(reader.GetString(reader.GetOrdinal("CreatedBy"))),
                        CreatedOn = (await reader.IsDBNullAsync(reader.GetOrdinal("CreatedOn"))) ? DateTime.Now : reader.GetDateTime(reader.GetOrdinal("CreatedOn")),
                        UpdatedOn = (await reader.IsDBNullAsync(reader.GetOrdinal("UpdatedOn"))) ? null : reader.GetDateTime(reader.GetOrdinal("UpdatedOn")),
                        CreatedByName = (await reader.IsDBNullAsync(reader.GetOrdinal("CreatedByName"))) ? string.Empty : reader.GetString(reader.GetOrdinal("CreatedByName")),
                        UpdatedBy = (await reader.IsDBNullAsync(reader.GetOrdinal("UpdatedBy"))) ? Guid.Empty : Guid.Parse(reader.GetString(reader.GetOrdinal("UpdatedBy"))),
                        OsId = (await reader.IsDBNullAsync(reader.GetOrdinal("OsId"))) ? null : reader.GetByte("OsId"),
                        Version = (await reader.IsDBNullAsync(reader.GetOrdinal("Version"))) ? string.Empty : reader.GetString(reader.GetOrdinal("Version")),
                    };
                    upgradeableReports.Add(customReport);
                }
            }
            await sqlConnection.CloseAsync();
        }
        catch (Exception ex)
        {
            // Any failure (connection, missing column, cast, parse) is written to the console
            // and rethrown, so callers can tell an error from an empty result.
            Console.WriteLine(ex.ToString());
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
        // Returns every mapped row when the read completes.
        return upgradeableReports.ToArray();
    }
}
