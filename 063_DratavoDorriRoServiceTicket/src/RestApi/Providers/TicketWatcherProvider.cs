using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

/// <summary>
/// Adds watchers to tickets in the ticket database.
/// </summary>
internal class TicketWatcherProvider : ITicketWatcherProvider
{
    private readonly string _connectionString;

    public TicketWatcherProvider(string connectionString)
    {
        _connectionString = connectionString;
    }

    public int AddWatcher(Guid userId, WatcherUser watcherUser)
    {
        using SqlConnection connection = new(_connectionString);
        connection.Open();
        using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AddWatcher";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@ticketId", watcherUser.TicketId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@watcherId", watcherUser.WatcherId) { SqlDbType = SqlDbType.UniqueIdentifier });
        var result = command.ExecuteScalar();
        // The procedure answers the watcher row's id; nothing (already watching) gives -1.
        return result is null or DBNull ? -1 : Convert.ToInt32(result, System.Globalization.CultureInfo.InvariantCulture);
    }
}
