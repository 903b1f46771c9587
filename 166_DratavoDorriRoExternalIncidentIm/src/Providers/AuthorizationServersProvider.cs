/*
 * Persists authorization server records in SQL Server through stored procedures, and encrypts
 * client secrets on the way in and decrypts them on the way out. Each public method opens its own
 * connection and runs one stored-procedure command. It then returns an output value or row count,
 * or maps the returned rows. Row-returning methods resolve column ordinals once per result set
 * with GetOrdinalColumnMapping and pass each row to AssociateRowToServer. Servers of type
 * ServiceNowCustomApi carry the literal "__CUSTOM__" marker in place of an encrypted secret, and
 * the encryption key is fetched only when a secret must actually be encrypted or decrypted.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Providers;

/// <inheritdoc cref="IAuthorizationServersProvider" />
internal class AuthorizationServersProvider : IAuthorizationServersProvider
{
    private readonly string _connectionString;
    /// <summary>
    /// Wrapping the key in Lazy means the encryption manager is asked for it only on the first
    /// Encrypt or Decrypt call. Constructing the provider, deleting, or reading only custom API
    /// rows never touches the key store.
    /// </summary>
    private readonly Lazy<IEncryptionKey> _encryptionKey;

    public AuthorizationServersProvider(string connectionString, IEncryptionManager encryptionManager)
    {
        // A null connection string fails here at construction instead of on the first query.
        ArgumentNullException.ThrowIfNull(connectionString);

        _connectionString = connectionString;

        // The lambda captures encryptionManager, and the default Lazy mode runs it at most once
        // even under concurrent first use.
        _encryptionKey = new(() => encryptionManager.GetEncryptionKey(EncryptionKeyName.ExternalIncidentSecrets));
    }

    #region Implementation of IAuthorizationServersProvider

    /// <inheritdoc cref="IAuthorizationServersProvider.Insert" />
    public async Task<int> Insert(ExternalIncidentServer server)
    {
        // Every call opens and disposes its own connection, so methods share no connection or
        // transaction state and can run concurrently.
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        // Custom API servers store the marker instead of an encrypted secret. AssociateRowToServer
        // returns the stored string unchanged for that type, so the marker round-trips as is.
        var clientSecret = server.ServerType is IntegrationType.ServiceNowCustomApi
            ? "__CUSTOM__"
            : _encryptionKey.Value.Encrypt(server.ClientSecret);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_Insert";

        command.Parameters.Add(new SqlParameter("@AuthorizationServerType", server.ServerType));
        command.Parameters.Add(new SqlParameter("@ReferenceId", server.ReferenceId));
        // The Uri is stored as text and rebuilt with new Uri in AssociateRowToServer, so the
        // stored value must stay a parseable absolute or relative URI string.
        command.Parameters.Add(new SqlParameter("@Url", server.Url.ToString()));
        command.Parameters.Add(new SqlParameter("@ConnectionName", server.ConnectionName));
        command.Parameters.Add(new SqlParameter("@ClientId", server.ClientId));
        command.Parameters.Add(new SqlParameter("@ClientSecret", clientSecret));
        command.Parameters.Add(new SqlParameter("@UpdateUserId", server.UpdateUserId));
        command.Parameters.Add(new SqlParameter("@TicketGroup", server.TicketGroup));
        command.Parameters.Add(new SqlParameter("@IsDeleted", server.IsDeleted));

        // The stored procedure fills this output parameter with the new row's identifier, and its
        // Value is available only after the command has executed.
        var idOutput = new SqlParameter("@AuthorizationServerId", SqlDbType.Int) { Direction = ParameterDirection.Output };
        command.Parameters.Add(idOutput);

        await command.ExecuteNonQueryAsync();

        // The cast expects the procedure to have assigned an int; a DBNull value would throw
        // InvalidCastException here.
        return (int)idOutput.Value;
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.SetCustomApiClientId" />
    public async Task SetCustomApiClientId(Guid referenceId, string? customApiClientId, Guid updateUserId)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_SetCustomApiClientId";

        command.Parameters.Add(new SqlParameter("@ReferenceId", referenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
        // A null parameter value would be treated as not supplied, so null is sent as DBNull to
        // write SQL NULL. The explicit NVarChar type keeps the parameter typed even when its value
        // is DBNull.
        command.Parameters.Add(new SqlParameter("@CustomApiClientId", customApiClientId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@UpdateUserId", updateUserId) { SqlDbType = SqlDbType.UniqueIdentifier });

        await command.ExecuteNonQueryAsync();
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.UpdateByReferenceId" />
    public async Task<ExternalIncidentServer?> UpdateByReferenceId(Guid referenceId, ExternalIncidentServerUpdatable server)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        // Update decides by the secret's value rather than the server type: passing "__CUSTOM__"
        // keeps the marker, while any other string, for example "abc", is encrypted before it is
        // stored.
        var clientSecret = server.ClientSecret == "__CUSTOM__"
            ? "__CUSTOM__"
            : _encryptionKey.Value.Encrypt(server.ClientSecret);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_Update";

        command.Parameters.Add(new SqlParameter("@ReferenceId", referenceId));
        command.Parameters.Add(new SqlParameter("@Url", server.Url.ToString()));
        command.Parameters.Add(new SqlParameter("@ConnectionName", server.ConnectionName));
        command.Parameters.Add(new SqlParameter("@ClientId", server.ClientId));
        command.Parameters.Add(new SqlParameter("@ClientSecret", clientSecret));
        command.Parameters.Add(new SqlParameter("@CustomApiClientId", server.CustomApiClientId ?? (object)DBNull.Value));
        command.Parameters.Add(new SqlParameter("@UpdateUserId", server.UpdateUserId));
        command.Parameters.Add(new SqlParameter("@IsDeleted", server.IsDeleted));

        // The update procedure returns the updated row, which is mapped back through the same path
        // as the read methods. If no row comes back, the method yields null.
        await using var reader = await command.ExecuteReaderAsync();

        // Ordinals come from the result set's schema, so they can be resolved before the first
        // ReadAsync and even when no row follows.
        var mapping = GetOrdinalColumnMapping(reader);

        return await reader.ReadAsync()
            ? AssociateRowToServer(reader, mapping)
            : null;
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.GetByType" />
    public async Task<IReadOnlyCollection<ExternalIncidentServer>> GetByType(IntegrationType type)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_GetByType";
        command.Parameters.Add(new SqlParameter("@type", type));

        // The capacity is only a pre-size; the list grows past 4 if more rows arrive.
        var result = new List<ExternalIncidentServer>(4);

        await using var reader = await command.ExecuteReaderAsync();

        var mapping = GetOrdinalColumnMapping(reader);

        // Each row is decrypted and mapped as it is read, so one undecryptable secret aborts the
        // whole call.
        while (await reader.ReadAsync())
        {
            result.Add(AssociateRowToServer(reader, mapping));
        }

        return result;
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.GetAll" />
    public async Task<IReadOnlyCollection<ExternalIncidentServer>> GetAll()
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_GetAll";

        var result = new List<ExternalIncidentServer>(8);

        await using var reader = await command.ExecuteReaderAsync();

        var mapping = GetOrdinalColumnMapping(reader);

        while (await reader.ReadAsync())
        {
            result.Add(AssociateRowToServer(reader, mapping));
        }

        return result;
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.GetByReferenceId" />
    public async Task<ExternalIncidentServer?> GetByReferenceId(Guid referenceId)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_GetByReferenceId";
        command.Parameters.Add(new SqlParameter("@id", referenceId) { SqlDbType = SqlDbType.UniqueIdentifier });

        await using var reader = await command.ExecuteReaderAsync();

        var mapping = GetOrdinalColumnMapping(reader);

        // Only the first row is mapped; any further rows the procedure returns are ignored.
        return !await reader.ReadAsync()
            ? null
            : AssociateRowToServer(reader, mapping);
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.GetAuthorizationServerByTicketReferenceId" />
    public async Task<ExternalIncidentServer?> GetAuthorizationServerByTicketReferenceId(Guid ticketReferenceId)
    {
        // An empty GUID is rejected before any connection is opened.
        if (ticketReferenceId == Guid.Empty)
        {
            throw new ArgumentException("Workbench reference ID cannot be empty", nameof(ticketReferenceId));
        }

        await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            await using var command = connection.CreateCommand();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_AuthorizationServers_GetByTicketReferenceId";
            command.Parameters.Add(new SqlParameter("@ticketReferenceId", ticketReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });

            await using var reader = await command.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                // Here the mapping is resolved only after a row is found, so an empty result skips
                // the ordinal lookups.
                var mapping = GetOrdinalColumnMapping(reader);
                return AssociateRowToServer(reader, mapping);
            }

            return null;
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.GetById" />
    public async Task<ExternalIncidentServer?> GetById(int id)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_GetById";
        command.Parameters.Add(new SqlParameter("@id", id) { SqlDbType = SqlDbType.Int });

        await using var reader = await command.ExecuteReaderAsync();

        var mapping = GetOrdinalColumnMapping(reader);

        return !await reader.ReadAsync()
            ? null
            : AssociateRowToServer(reader, mapping);
    }

    /// <inheritdoc cref="IAuthorizationServersProvider.Delete" />
    public async Task<bool> Delete(Guid referenceId)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_AuthorizationServers_Delete";
        command.Parameters.Add(new SqlParameter("@id", referenceId));

        var rowsAffected = await command.ExecuteNonQueryAsync();

        // True only when exactly one row was affected. Zero rows (no match) or several rows both
        // give false.
        return rowsAffected == 1;
    }

    #endregion // Implementation of IAuthorizationServersProvider

    /// <summary>
    /// Builds one server from the reader's current row. The type column decides whether the secret
    /// is decrypted: a ServiceNowCustomApi row returns its stored string as is, and any other type
    /// is passed through the lazily loaded key. Only CustomApiClientId is null-checked; a NULL in
    /// any other column makes its typed getter throw.
    /// </summary>
    private ExternalIncidentServer AssociateRowToServer(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        // GetByte requires the column to be a tinyint, and the byte is cast to IntegrationType
        // without checking that it names a defined member.
        var type = (IntegrationType)reader.GetByte(mapping.AuthorizationServerType);

        var clientSecret = type == IntegrationType.ServiceNowCustomApi
            ? reader.GetString(mapping.ClientSecret)
            : _encryptionKey.Value.Decrypt(reader.GetString(mapping.ClientSecret));

        return new()
        {
            AuthorizationServerId = reader.GetInt32(mapping.AuthorizationServerId),
            ReferenceId = reader.GetGuid(mapping.ReferenceId),
            ServerType = type,
            Url = new(reader.GetString(mapping.Url)),
            ConnectionName = reader.GetString(mapping.ConnectionName),
            ClientId = reader.GetString(mapping.ClientId),
            ClientSecret = clientSecret,
            UpdateUserId = reader.GetGuid(mapping.UpdateUserId),
            TicketGroup = reader.GetInt32(mapping.TicketGroup),
            IsDeleted = reader.GetBoolean(mapping.IsDeleted),
            CustomApiClientId = reader.IsDBNull(mapping.CustomApiClientId) ? null : reader.GetString(mapping.CustomApiClientId)
        };
    }

    /// <summary>
    /// Looks up every column by name once so per-row reads can use integer indexes. GetOrdinal
    /// throws IndexOutOfRangeException for a missing name, so every procedure whose rows reach
    /// AssociateRowToServer must return all eleven of these columns.
    /// </summary>
    private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
    {
        return new()
        {
            AuthorizationServerId = reader.GetOrdinal("AuthorizationServerId"),
            ReferenceId = reader.GetOrdinal("ReferenceId"),
            AuthorizationServerType = reader.GetOrdinal("AuthorizationServerType"),
            Url = reader.GetOrdinal("Url"),
            ConnectionName = reader.GetOrdinal("ConnectionName"),
            ClientId = reader.GetOrdinal("ClientId"),
            ClientSecret = reader.GetOrdinal("ClientSecret"),
            UpdateUserId = reader.GetOrdinal("UpdateUserId"),
            TicketGroup = reader.GetOrdinal("TicketGroup"),
            IsDeleted = reader.GetOrdinal("IsDeleted"),
            CustomApiClientId = reader.GetOrdinal("CustomApiClientId")
        };
    }

    /// <summary>
    /// Plain mutable fields holding the zero-based column positions of one result set; an instance
    /// is valid only for the reader it was built from.
    /// </summary>
    private class OrdinalColumnMapping
    {
        public int AuthorizationServerId;
        public int AuthorizationServerType;
        public int ReferenceId;
        public int Url;
        public int ConnectionName;
        public int ClientId;
        public int ClientSecret;
        public int UpdateUserId;
        public int TicketGroup;
        public int IsDeleted;
        public int CustomApiClientId;
    }
}
