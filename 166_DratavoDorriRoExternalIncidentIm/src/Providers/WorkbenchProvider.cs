/*
 * Wraps a set of SQL Server stored procedures that look up and change ticket, workbench, session,
 * watermark and device records. Every public method opens its own connection from the stored
 * connection string and builds a stored-procedure command with explicitly typed parameters. It
 * then maps the result from the first result row, from every row, from an output parameter or from
 * the affected-row count. Optional arguments that are null are sent as SQL NULL through
 * DBNull.Value. Two private mappers turn a positioned reader row into a WorkbenchSession or a
 * WorkbenchDetails. The connection string is the only state the methods share, so they can be
 * called in any order.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Providers;

/// <summary>
/// Instances hold no open connection between calls; each method creates one and disposes it through
/// await using when the method returns or throws.
/// </summary>
internal class WorkbenchProvider : IWorkbenchProvider
{
    /// <summary>
    /// Set once in the constructor and read by every method to build a new SqlConnection.
    /// </summary>
    private readonly string _connectionString;

    /// <summary>
    /// Only null is rejected here; an empty or malformed string is accepted and fails later, when a
    /// method first opens a connection.
    /// </summary>
    public WorkbenchProvider(string connectionString)
    {
        ArgumentNullException.ThrowIfNull(connectionString, nameof(connectionString));
        _connectionString = connectionString;
    }

    /// <summary>
    /// Runs wb_GetOrCreateTicket_UpdateName with six parameters and returns the ReferenceId column
    /// of the first result row. If the procedure returns no rows, it throws
    /// InvalidOperationException instead of returning Guid.Empty.
    /// </summary>
    public async Task<Guid> CreateOrGetTicketUpdateName(Guid userId, int groupId, IntegrationType serverType, Guid? ticketReferenceId, string? externalId, string? externalName)
    {
        await using var connection = new SqlConnection(_connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetOrCreateTicket_UpdateName";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@groupId", groupId) { SqlDbType = SqlDbType.Int });
        // The cast to object lets both sides of ?? share one type. For example, externalId = null
        // becomes DBNull.Value, and the procedure receives NULL rather than an empty string.
        command.Parameters.Add(new SqlParameter("@externalId", externalId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@externalName", externalName ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        // The IntegrationType value is sent as its underlying integer because the parameter is
        // typed Int.
        command.Parameters.Add(new SqlParameter("@ticketType", serverType) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.UniqueIdentifier });

        await using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            // Only the first row is read; any further rows or result sets the procedure returns
            // are ignored.
            return reader.GetGuid(reader.GetOrdinal("ReferenceId"));
        }

        throw new InvalidOperationException("Something went wrong");
    }

    public async Task<Guid> GetTicketUpdateName(int groupId, IntegrationType serverType, Guid? ticketReferenceId, string? externalId, string? externalName)
    {
        await using var connection = new SqlConnection(_connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetTicket_UpdateName";
        command.Parameters.Add(new SqlParameter("@groupId", groupId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@externalId", externalId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@externalName", externalName ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@ticketType", serverType) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.UniqueIdentifier });

        await using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            return reader.GetGuid(reader.GetOrdinal("ReferenceId"));
        }

        throw new InvalidOperationException("Something went wrong");
    }

    /// <summary>
    /// Sends the session reference and new watermark to wb_UpdateWorkbenchSessionWatermark. If a
    /// row comes back, it is mapped through the private GetWorkbenchSession(reader) overload;
    /// otherwise the method returns null.
    /// </summary>
    public async Task<WorkbenchSession?> UpdateWorkbenchSessionWatermark(Guid referenceId, int externalWatermark)
    {
        await using var connection = new SqlConnection(_connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_UpdateWorkbenchSessionWatermark";
        command.Parameters.Add(new SqlParameter("@referenceId", referenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@externalWatermark", externalWatermark) { SqlDbType = System.Data.SqlDbType.Int });

        WorkbenchSession? result = null;
        await using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            result = GetWorkbenchSession(reader);
        }

        return result;
    }

    /// <summary>
    /// Reads one session by reference id and returns null when the procedure yields no row. This
    /// public overload and the private reader overload share a name, and the argument type picks
    /// between them.
    /// </summary>
    public async Task<WorkbenchSession?> GetWorkbenchSession(Guid referenceId)
    {
        await using var connection = new SqlConnection(_connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetWorkbenchSession";
        command.Parameters.Add(new SqlParameter("@referenceId", referenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });

        WorkbenchSession? result = null;
        await using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            result = GetWorkbenchSession(reader);
        }

        return result;
    }

    /// <summary>
    /// The external user id, external session id, access level and watermark all come from
    /// externalSessionDetails and are passed as they are. Only externalUrl is converted to NULL
    /// when it is null. The new session's SessionReferenceId is read from the first result row.
    /// </summary>
    public async Task<Guid> CreateWorkbenchSession(Guid userId, Guid sessionId, Guid ticketReferenceId, ExternalSessionDetails externalSessionDetails, string? externalUrl)
    {
        await using var connection = new SqlConnection(_connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_CreateSession";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@externalUserId", externalSessionDetails.ExternalUserId) { SqlDbType = System.Data.SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@dorriroSessionId", sessionId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@externalSessionId", externalSessionDetails.ExternalSessionId) { SqlDbType = System.Data.SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        // UserAccessLevel is sent as an Int parameter.
        command.Parameters.Add(new SqlParameter("@accessLevel", externalSessionDetails.UserAccessLevel) { SqlDbType = System.Data.SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@externalWatermark", externalSessionDetails.ExternalWatermark) { SqlDbType = System.Data.SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@externalUrl", externalUrl ?? (object)DBNull.Value) { SqlDbType = System.Data.SqlDbType.NVarChar });

        await using var reader = await command.ExecuteReaderAsync();
        await reader.ReadAsync();

        return reader.GetGuid(reader.GetOrdinal("SessionReferenceId"));
    }

    /// <summary>
    /// Returns the count reported by ExecuteNonQueryAsync. SQL Server reports -1 when the procedure
    /// runs with SET NOCOUNT ON, so a zero or negative value does not by itself show whether
    /// anything was removed.
    /// </summary>
    public async Task<int> DeleteWorkbench(Guid userId, Guid ticketReferenceId)
    {
        await using var connection = new SqlConnection(_connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_DeleteWorkbench";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });

        var rowCount = await command.ExecuteNonQueryAsync();

        return rowCount;
    }

    /// <summary>
    /// Returns null when wb_GetWorkbench yields no row; otherwise maps the first row with the
    /// private GetWorkbench(reader) overload.
    /// </summary>
    public async Task<WorkbenchDetails?> GetWorkbench(Guid ticketReferenceId)
    {
        await using var connection = new SqlConnection(this._connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetWorkbench";
        command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        await using var reader = await command.ExecuteReaderAsync();

        if (!await reader.ReadAsync())
            return null;

        return GetWorkbench(reader);
    }

    public async Task<int> GetWatermark(Guid ticketReferenceId)
    {
        await using var connection = new SqlConnection(this._connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetOrCreateWatermark";

        command.Parameters.Add(new SqlParameter("@TicketReferenceId", ticketReferenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        var output = new SqlParameter("@WatermarkVersion", System.Data.SqlDbType.Int)
        {
            Direction = System.Data.ParameterDirection.Output
        };
        command.Parameters.Add(output);
        command.ExecuteNonQuery();
        return (int)output.Value;
    }

    public async Task<int> UpdateWatermark(Guid ticketReferenceId)
    {
        await using var connection = new SqlConnection(this._connectionString);
        connection.Open();
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_UpdateWatermark";

        command.Parameters.Add(new SqlParameter("@TicketReferenceId", ticketReferenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        var output = new SqlParameter("@WatermarkVersion", System.Data.SqlDbType.Int)
        {
            Direction = System.Data.ParameterDirection.Output
        };
        command.Parameters.Add(output);
        command.ExecuteNonQuery();
        return (int)output.Value;
    }

    /// <summary>
    /// Sends the device id list to wb_SyncDevices as a table-valued parameter, then sorts each
    /// returned row into added, deleted or failed lists by its ReconcileStatus.
    /// </summary>
    public async Task<DeviceReconcileResult> SyncDevices(Guid userId, Guid ticketReferenceId, IReadOnlyCollection<string> deviceIds, ReconcileMode reconcileMode, bool setSync = true)
    {
        // Both ids are checked against Guid.Empty before any connection is opened. The parameter
        // name is passed as the exception message.
        if (userId == Guid.Empty)
        {
            throw new ArgumentException(nameof(userId));
        }

        if (ticketReferenceId == Guid.Empty)
        {
            throw new ArgumentException(nameof(ticketReferenceId));
        }

        // Builds a one-column string table. Duplicates in deviceIds become duplicate rows, and an
        // empty collection sends an empty table rather than NULL.
        var deviceIdTable = new DataTable();
        deviceIdTable.Columns.Add("Id", typeof(string));
        foreach (var deviceId in deviceIds)
        {
            deviceIdTable.Rows.Add(deviceId);  // One string per row
        }
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_SyncDevices";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
        // Structured marks this as a table-valued parameter, so the DataTable's column layout has
        // to match the table type the procedure declares for @asstDeviceIds.
        command.Parameters.Add(new SqlParameter("@asstDeviceIds", deviceIdTable) { SqlDbType = System.Data.SqlDbType.Structured });
        // The ReconcileMode value is sent as TinyInt, so its underlying number has to fit in 0 to
        // 255.
        command.Parameters.Add(new SqlParameter("@reconcileMode", reconcileMode) { SqlDbType = System.Data.SqlDbType.TinyInt });
        // setSync defaults to true, and that default is sent as Bit 1.
        command.Parameters.Add(new SqlParameter("@setSync", setSync) { SqlDbType = System.Data.SqlDbType.Bit });

        using var reader = await command.ExecuteReaderAsync();

        var addedDeviceIds = new List<string>();
        var deletedDeviceIds = new List<string>();
        var failedDeviceIds = new List<string>();

        while (await reader.ReadAsync())
        {
            // The status is cast from the integer column without range checks. Example: a row with
            // ReconcileStatus equal to ADDED and McDeviceId "d1" puts "d1" in Added. A status
            // matching none of the three cases skips the switch, and that row's id appears in no
            // list.
            var status = (ReconcileStatus)reader.GetInt32(reader.GetOrdinal("ReconcileStatus"));
            var mcId = reader.GetString(reader.GetOrdinal("McDeviceId"));
            switch (status)
            {
                case ReconcileStatus.ADDED:
                    addedDeviceIds.Add(mcId);
                    break;
                case ReconcileStatus.DELETED:
                    deletedDeviceIds.Add(mcId);
                    break;
                case ReconcileStatus.FAILED:
                    failedDeviceIds.Add(mcId);
                    break;
            }
        }

        // All three lists are always non-null. They are empty when the procedure returns no rows.
        return new DeviceReconcileResult
        {
            Added = addedDeviceIds,
            Deleted = deletedDeviceIds,
            Failed = failedDeviceIds
        };
    }

    /// <summary>
    /// Maps the current row by column name, so column order in the procedure's result does not
    /// matter but names must match. Only ExternalId and ExternalUrl are null-checked; a NULL in any
    /// other column makes the typed getter throw SqlNullValueException. Note that the ExternalId
    /// column fills ExternalTicketId and the GroupId column fills TicketGroup.
    /// </summary>
    private WorkbenchSession GetWorkbenchSession(SqlDataReader reader)
    {
        var externalUrlIndex = reader.GetOrdinal("ExternalUrl");
        var externalIdIndex = reader.GetOrdinal("ExternalId");

        return new WorkbenchSession
        {
            SessionId = reader.GetGuid(reader.GetOrdinal("SessionId")),
            ReferenceId = reader.GetGuid(reader.GetOrdinal("SessionReferenceId")),
            ExternalSessionId = reader.GetString(reader.GetOrdinal("ExternalSessionId")),
            TicketId = reader.GetInt32(reader.GetOrdinal("TicketId")),
            ExternalUserId = reader.GetString(reader.GetOrdinal("ExternalUserId")),
            UserId = reader.GetGuid(reader.GetOrdinal("UserId")),
            ExternalTicketId = reader.IsDBNull(externalIdIndex) ? null : reader.GetString(externalIdIndex),
            TicketGroup = reader.GetInt32(reader.GetOrdinal("GroupId")),
            ExternalWatermark = reader.GetInt32(reader.GetOrdinal("ExternalWatermark")),
            CreationTime = reader.GetDateTime(reader.GetOrdinal("CreationTime")),
            TicketReferenceId = reader.GetGuid(reader.GetOrdinal("TicketReferenceId")),
            ExternalUrl = reader.IsDBNull(externalUrlIndex) ? null : reader.GetString(externalUrlIndex),
        };
    }

    /// <summary>
    /// ExternalId and LastSyncTime may be NULL and map to null. TicketType is cast to
    /// IntegrationType without validation, so an integer with no named member still produces a
    /// value.
    /// </summary>
    private WorkbenchDetails GetWorkbench(SqlDataReader reader)
    {
        var externalIdIndex = reader.GetOrdinal("ExternalId");
        var lastSyncTimeIndex = reader.GetOrdinal("LastSyncTime");
        var details = new WorkbenchDetails
        {
            Subject = reader.GetString(reader.GetOrdinal("Subject")),
            ExternalId = reader.IsDBNull(externalIdIndex) ? null : reader.GetString(externalIdIndex),
            TicketType = (IntegrationType)reader.GetInt32(reader.GetOrdinal("TicketType")),
            ReferenceId = reader.GetGuid(reader.GetOrdinal("ReferenceId")),
            LastSyncTime = reader.IsDBNull(lastSyncTimeIndex) ? null : reader.GetDateTime(lastSyncTimeIndex),
            TicketId = reader.GetInt32(reader.GetOrdinal("TicketId")),
            GroupId = reader.GetInt32(reader.GetOrdinal("GroupId")),
        };
        return details;
    }

    /// <summary>
    /// Runs wb_UpdateWorkbenchLastSyncTime and discards the affected-row count. Guid.Empty is
    /// passed through to the procedure without a check.
    /// </summary>
    public async Task UpdateWorkbenchLastSyncTime(Guid workbenchId)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_UpdateWorkbenchLastSyncTime";
        command.Parameters.Add(new SqlParameter("@workbenchId", workbenchId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });

        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Separates two cases a caller may need to tell apart. A missing row throws
    /// InvalidOperationException, while an existing row whose LastSyncTime is NULL returns null.
    /// </summary>
    public async Task<DateTime?> GetWorkbenchLastSyncTime(Guid workbenchId)
    {
        if (workbenchId == Guid.Empty)
        {
            throw new ArgumentException(nameof(workbenchId));
        }

        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetWorkbenchLastSyncTime";
        // Sets the type in the constructor and the value afterwards; the result is the same as the
        // typed initializers used elsewhere in this class.
        command.Parameters.Add(new SqlParameter("@workbenchId", SqlDbType.UniqueIdentifier) { Value = workbenchId });

        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
        {
            throw new InvalidOperationException("Something went wrong");
        }

        var lastSyncTimeIndex = reader.GetOrdinal("LastSyncTime");
        return reader.IsDBNull(lastSyncTimeIndex) ? null : reader.GetDateTime(lastSyncTimeIndex);
    }

    /// <summary>
    /// Shares wb_GetIdsByWorkbenchId with GetGroupIdByWorkbenchId and keeps only TicketId. A caller
    /// needing both ids runs the procedure twice. Returns null when no row matches.
    /// </summary>
    public async Task<int?> GetTicketIdByWorkbenchId(Guid workbenchId)
    {
        if (workbenchId == Guid.Empty)
        {
            throw new ArgumentException(nameof(workbenchId));
        }

        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetIdsByWorkbenchId";
        command.Parameters.Add(new SqlParameter("@workbenchId", workbenchId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });

        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
        {
            return null;
        }
        return reader.GetInt32(reader.GetOrdinal("TicketId"));
    }

    /// <summary>
    /// Same procedure and checks as GetTicketIdByWorkbenchId, but returns the GroupId column of the
    /// first row, or null when there is no row.
    /// </summary>
    public async Task<int?> GetGroupIdByWorkbenchId(Guid workbenchId)
    {
        if (workbenchId == Guid.Empty)
        {
            throw new ArgumentException(nameof(workbenchId));
        }

        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "wb_GetIdsByWorkbenchId";
        command.Parameters.Add(new SqlParameter("@workbenchId", workbenchId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });

        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
        {
            return null;
        }
        return reader.GetInt32(reader.GetOrdinal("GroupId"));
    }
}
