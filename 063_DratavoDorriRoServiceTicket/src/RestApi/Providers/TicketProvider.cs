using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Group;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

/// <summary>
/// Reads tickets, the dashboard and ticket searches from the ticket database; each procedure answers JSON as one value.
/// </summary>
internal class TicketProvider : ITicketProvider
{
    private readonly string _connectionString;

    public TicketProvider(string connectionString)
    {
        _connectionString = connectionString;
    }

    public async Task<ExtendedTicketModel> GetTicket(int ticketId, Guid userId, bool isWfsRole, GroupTypeId groupTypeId)
    {
        var json = await ExecuteScalar("im_GetTicket",
            new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int },
            new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier },
            new SqlParameter("@wfs", isWfsRole) { SqlDbType = SqlDbType.Bit },
            new SqlParameter("@groupTypeId", (int)groupTypeId) { SqlDbType = SqlDbType.Int });
        // No row means no such ticket (or none this user may see): null, which the controllers answer as not found.
        return json is null or DBNull ? null : JsonConvert.DeserializeObject<ExtendedTicketModel>(Convert.ToString(json, CultureInfo.InvariantCulture));
    }

    public async Task<TicketDashboard> GetTicketDashboardData(Guid userId, TicketsParameters parameters, bool isSsp)
    {
        var json = await ExecuteScalar("im_GetTicketDashboard",
            new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier },
            new SqlParameter("@skip", parameters.Skip) { SqlDbType = SqlDbType.Int },
            new SqlParameter("@take", parameters.Take) { SqlDbType = SqlDbType.Int },
            new SqlParameter("@sort", (object)parameters.Order ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@filter", (object)parameters.Filter ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@groups", parameters.Groups is null ? DBNull.Value : string.Join(",", parameters.Groups)) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@isSsp", isSsp) { SqlDbType = SqlDbType.Bit });
        var dashboard = json is null or DBNull ? new TicketDashboard() : JsonConvert.DeserializeObject<TicketDashboard>(Convert.ToString(json, CultureInfo.InvariantCulture));
        // The controllers filter the table's rows, so an empty dashboard still has a table.
        dashboard.DashboardTable ??= new TicketDashboard.ChartWrapper<TicketDashboard.TicketResult>();
        dashboard.DashboardTable.Results ??= [];
        return dashboard;
    }

    public async Task<IEnumerable<TicketSearch>> SearchTicketsForLink(Guid userId, int ticketId, string groupList, string searchString)
    {
        var json = await ExecuteScalar("im_SearchTicketsForLink",
            new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier },
            new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int },
            new SqlParameter("@groupList", (object)groupList ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@searchString", (object)searchString ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        return json.AsJsonArray(true).Apply(JsonConvert.DeserializeObject<List<TicketSearch>>);
    }

    public async Task<string> SearchTicketsForExport(Guid userId, CsvSearch search)
    {
        var parameters = search.Parameters ?? new TicketsParameters();
        var csv = await ExecuteScalar("im_SearchTicketsForExport",
            new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier },
            new SqlParameter("@searchString", (object)search.SearchString ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@fields", search.Fields is null ? DBNull.Value : string.Join(",", search.Fields)) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@sort", (object)parameters.Order ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@filter", (object)parameters.Filter ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar },
            new SqlParameter("@groups", parameters.Groups is null ? DBNull.Value : string.Join(",", parameters.Groups)) { SqlDbType = SqlDbType.NVarChar });
        // Nothing found gives null, which the controller answers as not found.
        return csv is null or DBNull ? null : Convert.ToString(csv, CultureInfo.InvariantCulture);
    }

    private async Task<object> ExecuteScalar(string procedure, params SqlParameter[] parameters)
    {
        await using SqlConnection connection = new(_connectionString);
        await connection.OpenAsync();
        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = procedure;
        command.Parameters.AddRange(parameters);
        return await command.ExecuteScalarAsync();
    }
}
