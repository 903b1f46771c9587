/*
 * Reads and writes user presence through SQL Server stored procedures, opening a new connection
 * for each call. GetUsersStatesAsync passes the requested ids as one table-valued parameter and
 * maps every result row to PresenceData. The three update methods each set up a different
 * procedure and hand the command to UpsertAndGetStatusAsync. That helper reads a previous and a
 * current status from the first row and reports the current one only when the two differ, so a
 * null result tells callers that nothing observable changed.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;

public class PresenceDataProvider(string connectionString)
    : IPresenceDataProvider
{
    public async Task<IEnumerable<PresenceData>> GetUsersStatesAsync(
        IEnumerable<Guid> userIds,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(userIds);

        var states = new List<PresenceData>();

        // The whole id list goes to the database in one parameter, built with a column named "Id".
        var ids = SqlProviderUtils.CreateIdsTable(userIds, "Id");

        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.Presence_Get";
        command.Parameters.AddWithValue("@Ids", ids);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            // Each row is expected to hold the user id in column 0 and the status in column 1.
            states.Add(ReadPresenceData(reader));
        }

        // Empty input or no matching rows yields an empty list; row order is whatever the
        // procedure returns.
        return states;
    }

    public async Task<PresenceStatus?> UpdateSignalingStateAsync(
        Guid userId,
        bool state,
        CancellationToken cancellationToken
    )
    {
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.Presence_SetOnline";
        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@Online", state);

        return await UpsertAndGetStatusAsync(command, cancellationToken);
    }

    public async Task<PresenceStatus?> UpdateCallStateAsync(
        Guid userId,
        bool state,
        CancellationToken cancellationToken
    )
    {
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.Presence_SetInACall";
        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@InACall", state);

        return await UpsertAndGetStatusAsync(command, cancellationToken);
    }

    public async Task<PresenceStatus?> UpdateStatusAsync(
        Guid userId,
        PresenceStatus? status,
        CancellationToken cancellationToken
    )
    {
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.Presence_SetStatus";
        command.Parameters.AddWithValue("@UserId", userId);

        // A null status leaves @Status out of the parameter list entirely, so the procedure runs
        // without that argument.
        if (status.HasValue)
        {
            command.Parameters.AddWithValue("@Status", status.Value);
        }

        return await UpsertAndGetStatusAsync(command, cancellationToken);
    }

    private static PresenceData ReadPresenceData(SqlDataReader reader)
    {
        // A database null status becomes PresenceStatus.None here. UpsertAndGetStatusAsync keeps
        // it as null instead. The unboxing cast needs the column's CLR type to match the enum's
        // underlying type.
        return new PresenceData
        {
            UserId = reader.GetGuid(0),
            Status = reader.IsDBNull(1)
                ? PresenceStatus.None
                : (PresenceStatus)reader.GetValue(1),
        };
    }

    private static async Task<PresenceStatus?> UpsertAndGetStatusAsync(
        SqlCommand command,
        CancellationToken cancellationToken
    )
    {
        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        await reader.ReadAsync(cancellationToken);

        // A result with fewer than two columns is treated as no change and returns null.
        if (reader.FieldCount < 2)
        {
            return null;
        }

        var previousValue = reader.GetValue(0);
        var currentValue = reader.GetValue(1);

        var previousStatus = previousValue is DBNull
            ? (PresenceStatus?)null
            : (PresenceStatus)previousValue;

        var currentStatus = currentValue is DBNull
            ? (PresenceStatus?)null
            : (PresenceStatus)currentValue;

        // Worked cases: previous DBNull and current 2 gives 2. Previous 2 and current 2 gives
        // null. Previous 2 and current DBNull also gives null, because the current value is null,
        // so clearing a status looks the same to callers as no change.
        return previousStatus != currentStatus ? currentStatus : null;
    }
}
