/*
 * Stores session records and the token rows attached to them in SQL Server, using stored
 * procedures only. Outgoing data is copied into DataTables whose column layout mirrors the
 * procedures' table-valued parameters. Incoming rows are read through column ordinals that are
 * looked up once per result set and kept in small mapping objects. Every value sent, whether
 * scalar or table, first passes through ReplaceMinDateWithDbNull, so DateTime.MinValue and null
 * reach the database as NULL. Each public method opens and disposes its own connection, so the
 * connection string is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.Ado
{
    internal class SessionDataProvider : ISessionDataProvider
    {
        /// <summary>
        /// Max length of the AccessToken field.
        /// </summary>
        public const int AccessTokenMaxLength = 8000;

        /// <summary>
        /// Max length of the TokenId field.
        /// </summary>
        public const int MaxTokenIdLength = 250;

        /// <summary>
        /// Max length of the RefreshToken field.
        /// </summary>
        public const int RefreshTokenMaxLength = 8000;

        /// <summary>
        /// Max length of the McSessionId field.
        /// </summary>
        public const int McSessionIdMaxLength = 500;

        /// <summary>
        /// Max length of the McGrantType field.
        /// </summary>
        public const int McGrantTypeMaxLength = 500;

        /// <summary>
        /// Max length of the McUserName field.
        /// </summary>
        public const int McUserNameMaxLength = 500;

        /// <summary>
        /// Max length of the McUserDomain field.
        /// </summary>
        public const int McUserDomainMaxLength = 500;

        /// <summary>
        /// Set once by the constructor and never changed. Each public method creates a new
        /// SqlConnection from it, so an instance holds no open connection between calls.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Only null is rejected here. An empty or malformed string is not checked and fails only
        /// when a method creates or opens a connection.
        /// </summary>
        public SessionDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException(nameof(connectionString));
            }
            _connectionString = connectionString;
        }

        /// <summary>
        /// Writes one session and its tokens in a single procedure call. The session becomes a
        /// one-row table and value.McTokens becomes a second table, so the procedure receives both
        /// sets together. The result is whatever ExecuteNonQueryAsync reports. The initial 1 is
        /// never returned, because any failure throws before the method reaches the return.
        /// </summary>
        public async Task<int> SetAsync(SessionData value, CancellationToken cancellationToken)
        {
            int result = 1;
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                // Both tables are built after the connection is opened. A string longer than its
                // column's MaxLength throws while the tables are built, and the using block then
                // closes the connection without calling the procedure. McTokens must not be null,
                // because the token table builder enumerates it directly.
                var sessions = GetDataTableFrom(new[] { value });
                var tokens = GetDataTableFrom(value.McTokens);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_SetSession";
                    // SqlDbType.Structured sends the DataTable as a table-valued parameter. Its
                    // columns are matched to the procedure's table type by position, so the column
                    // order in the builders must match that type.
                    command.Parameters.Add(new SqlParameter("@sessions", sessions) { SqlDbType = SqlDbType.Structured });
                    command.Parameters.Add(new SqlParameter("@tokens", tokens) { SqlDbType = SqlDbType.Structured });
                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the sessions whose ids are listed, optionally narrowed by hostId, and attaches
        /// their tokens. The procedure returns two result sets in a fixed order, sessions first and
        /// tokens second, and the reader must consume them in that order.
        /// </summary>
        public async Task<IEnumerable<SessionData>> GetAsync(int? hostId,
            IEnumerable<Guid> sessionIds, CancellationToken cancellationToken)
        {
            if (sessionIds == null)
            {
                throw new ArgumentNullException(nameof(sessionIds));
            }
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_GetSession";
                    var sessionIdTable = GetDataTableFrom(sessionIds);
                    // A null hostId boxes to null and the helper sends it as DBNull, so the
                    // procedure receives NULL rather than a missing parameter. For example, hostId
                    // = 7 is sent as 7 unchanged.
                    command.Parameters.Add(new SqlParameter("@hostId", ReplaceMinDateWithDbNull(hostId)));
                    // The DataTable is neither null, DBNull nor a DateTime, so the helper returns
                    // it unchanged. The call only keeps parameter handling uniform across the
                    // methods.
                    command.Parameters.Add(new SqlParameter("@sessionIds", ReplaceMinDateWithDbNull(sessionIdTable))
                    {
                        SqlDbType = SqlDbType.Structured
                    });
                    var sessions = new List<SessionData>();
                    var mcTokens = new List<McTokenData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        // Ordinals are looked up once per result set instead of by name on every
                        // row. GetOrdinal throws IndexOutOfRangeException if the procedure omits
                        // an expected column.
                        SessionColumnMapping mapping = GetSessionColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            sessions.Add(ReadSessionDataFrom(reader, mapping));
                        }

                        // Moves the reader to the token result set. The token mapping must be
                        // built after this call, because ordinals belong to the current result set
                        // and not to the first one.
                        await reader.NextResultAsync(cancellationToken);
                        McTokenColumnMapping mcTokenMapping = GetMcTokenColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            mcTokens.Add(ReadMcTokenDataFrom(reader, mcTokenMapping));
                        }
                    }

                    // map sessionIds to tokens
                    var mcTokensGroupedBySessionIds = mcTokens.GroupBy(mcToken => mcToken.SessionId)
                        .ToDictionary(g => g.Key, g => g.ToList());

                    // populate tokens in sessions
                    foreach (var session in sessions)
                    {
                        // Tokens are first grouped into lists by SessionId, so each session is
                        // matched with one dictionary lookup. For example, three token rows for
                        // session A and none for session B give A a list of three and leave B's
                        // McTokens untouched. Token rows whose SessionId matches no loaded session
                        // are dropped.
                        if (mcTokensGroupedBySessionIds.TryGetValue(session.Id, out var tokensForThisSession))
                        {
                            session.McTokens = tokensForThisSession;
                        }
                    }

                    // The list is returned even when it is empty. Duplicate session rows from the
                    // procedure would each receive the same token list instance.
                    return sessions;
                }
            }
        }

        /// <summary>
        /// Deletes expired sessions for the host and reports, through an output parameter, the
        /// earliest remaining expiration time. A NULL output arrives as DBNull, which the as-cast
        /// turns into null, so a null result means the procedure reported no time.
        /// </summary>
        public async Task<DateTime?> RemoveExpiredGetEarliestTimestamp(int hostId,
            CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_DeleteExpiredAndGetEarliestToExpireSession";
                    command.Parameters.Add(new SqlParameter("@hostId", ReplaceMinDateWithDbNull(hostId)));
                    // The output parameter is declared nullable so the procedure may leave it
                    // NULL. Its Value is only filled in after the command has finished executing.
                    command.Parameters.Add(new SqlParameter("@nextDateTime", DbType.DateTime)
                        { Direction = ParameterDirection.Output, IsNullable = true, DbType = DbType.DateTime });
                    await command.ExecuteNonQueryAsync(cancellationToken);
                    // This DateTime is returned as read, without DateTime.SpecifyKind, so it is
                    // not marked as UTC, unlike the times the row readers below produce.
                    return command.Parameters["@nextDateTime"].Value as DateTime?;
                }
            }
        }

        /// <summary>
        /// Returns the tokens the procedure selects for renewal, given a cutoff time and a host. A
        /// cutoff of DateTime.MinValue is sent as NULL by the helper, while any other cutoff, such
        /// as noon, is sent unchanged. The result set must contain the columns that
        /// GetMcTokenColumnMapping expects.
        /// </summary>
        public async Task<IEnumerable<McTokenData>> GetMcTokensToRenew(DateTime expireBeforeOrAt,
            int hostId, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_GetMcTokenForRenewal";
                    command.Parameters.Add(new SqlParameter("@expireBeforeOrAt",
                        ReplaceMinDateWithDbNull(expireBeforeOrAt)));
                    command.Parameters.Add(new SqlParameter("@hostId", ReplaceMinDateWithDbNull(hostId)));
                    var mcTokens = new List<McTokenData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        McTokenColumnMapping mcTokenMapping = GetMcTokenColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            mcTokens.Add(ReadMcTokenDataFrom(reader, mcTokenMapping));
                        }
                    }
                    // The list is filled completely before the reader and connection are disposed,
                    // so callers can enumerate the result after this method returns. AsEnumerable
                    // only changes the static type.
                    return mcTokens.AsEnumerable();
                }
            }
        }

        /// <summary>
        /// Uses the same read pattern as GetMcTokensToRenew, with only the host as input. Which
        /// tokens count as earliest to expire is decided entirely by the procedure.
        /// </summary>
        public async Task<IEnumerable<McTokenData>> GetEarliestToExpireMcTokens(int hostId,
            CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_GetEarliestToExpireMcTokens";
                    command.Parameters.Add(new SqlParameter("@hostId", ReplaceMinDateWithDbNull(hostId)));
                    var mcTokens = new List<McTokenData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        McTokenColumnMapping mcTokenMapping = GetMcTokenColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            mcTokens.Add(ReadMcTokenDataFrom(reader, mcTokenMapping));
                        }
                    }
                    return mcTokens.AsEnumerable();
                }
            }
        }

        /// <summary>
        /// Deletes tokens identified by pairs of session id and connection id, sent together as one
        /// two-column table. The result is the count ExecuteNonQueryAsync reports. The initial -1
        /// is never returned, because any failure throws first.
        /// </summary>
        public async Task<int> DeleteMcTokensAsync(IEnumerable<Tuple<Guid, int>> mcTokenKeys,
            CancellationToken cancellationToken)
        {
            var result = -1;

            if (mcTokenKeys == null)
            {
                throw new ArgumentNullException(nameof(mcTokenKeys));
            }
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_DeleteMcToken";
                    // Duplicate pairs in mcTokenKeys produce duplicate rows, because this
                    // DataTable does not enforce uniqueness.
                    var tokenIds = GetDataTableFrom(mcTokenKeys);
                    command.Parameters.Add(new SqlParameter("@tokenIds", ReplaceMinDateWithDbNull(tokenIds))
                    {
                        SqlDbType = SqlDbType.Structured
                    });
                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the listed sessions in one call by sending their ids as a one-column table. An
        /// empty sequence still sends a table, just one with no rows.
        /// </summary>
        public async Task<int> DeleteAsync(IEnumerable<Guid> sessionIds, CancellationToken cancellationToken)
        {
            int result = 1;
            if (sessionIds == null)
            {
                throw new ArgumentNullException(nameof(sessionIds));
            }
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_DeleteSession";
                    var sessionIdTable = GetDataTableFrom(sessionIds);
                    command.Parameters.Add(new SqlParameter("@sessions", ReplaceMinDateWithDbNull(sessionIdTable))
                    {
                        SqlDbType = SqlDbType.Structured
                    });
                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes every session of one user. Nothing is returned, so callers cannot tell how many
        /// sessions were removed. AddWithValue infers a uniqueidentifier parameter from the Guid.
        /// </summary>
        public async Task DeleteSessionsByUserIdAsync(Guid userId, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.im_DeleteSessionByUserId";
                    command.Parameters.AddWithValue("@UserId", userId);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Builds the session table-valued parameter. Column order and types here must match the
        /// procedure's table type, because the columns are mapped by position. Id and HostId reject
        /// DBNull, so a row whose value for either of them becomes NULL throws when that value is
        /// assigned.
        /// </summary>
        private static DataTable GetDataTableFrom(IEnumerable<SessionData> sessions)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("UserId", typeof(Guid)) { AllowDBNull = true });
            dataTable.Columns.Add(new DataColumn("HostId", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("McSessionId", typeof(string))
            { AllowDBNull = true, MaxLength = McSessionIdMaxLength });
            dataTable.Columns.Add(new DataColumn("McUserName", typeof(string))
            { AllowDBNull = true, MaxLength = McUserNameMaxLength });
            dataTable.Columns.Add(new DataColumn("McUserDomain", typeof(string))
            { AllowDBNull = true, MaxLength = McUserDomainMaxLength });
            // A CreationTime or ExpirationTime equal to DateTime.MinValue is stored as DBNull by
            // the helper, which these columns allow. Any other DateTime is sent as it is, with no
            // time-zone conversion.
            dataTable.Columns.Add(new DataColumn("CreationTime", typeof(DateTime)) { AllowDBNull = true });
            dataTable.Columns.Add(new DataColumn("ExpirationTime", typeof(DateTime)) { AllowDBNull = true });

            foreach (SessionData session in sessions)
            {
                var row = dataTable.NewRow();
                row["Id"] = ReplaceMinDateWithDbNull(session.Id);
                row["UserId"] = ReplaceMinDateWithDbNull(session.UserId);
                row["HostId"] = ReplaceMinDateWithDbNull(session.HostId);
                row["McSessionId"] = ReplaceMinDateWithDbNull(session.McSessionId);
                // Each string assignment is checked against the column's MaxLength. For example, a
                // 501-character McUserName exceeds the 500 limit, and the DataTable throws an
                // ArgumentException here, before anything is sent.
                row["McUserName"] = ReplaceMinDateWithDbNull(session.McUserName);
                row["McUserDomain"] = ReplaceMinDateWithDbNull(session.McUserDomain);
                row["CreationTime"] = ReplaceMinDateWithDbNull(session.CreationTime);
                row["ExpirationTime"] = ReplaceMinDateWithDbNull(session.ExpirationTime);
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Turns the current session row into a SessionData. Id is cast directly, so a NULL Id
        /// throws InvalidCastException. Every other column is assigned only when it is not DBNull;
        /// otherwise the property keeps its default.
        /// </summary>
        private static SessionData ReadSessionDataFrom(SqlDataReader reader, SessionColumnMapping mapping)
        {
            var session = new SessionData();
            session.Id = (Guid)reader.GetValue(mapping.Id);
            var value = reader.GetValue(mapping.UserId);
            if (value != DBNull.Value)
            {
                session.UserId = (Guid)value;
            }
            value = reader.GetValue(mapping.HostId);
            if (value != DBNull.Value)
            {
                session.HostId = (int)value;
            }
            value = reader.GetValue(mapping.McSessionId);
            if (value != DBNull.Value)
            {
                session.McSessionId = (string)value;
            }
            value = reader.GetValue(mapping.McUserName);
            if (value != DBNull.Value)
            {
                session.McUserName = (string)value;
            }
            value = reader.GetValue(mapping.McUserDomain);
            if (value != DBNull.Value)
            {
                session.McUserDomain = (string)value;
            }
            value = reader.GetValue(mapping.CreationTime);
            if (value != DBNull.Value)
            {
                // SpecifyKind labels the stored value as UTC without shifting it. For example, a
                // stored 10:00 is returned as 10:00 with Kind Utc, so later conversions to local
                // time treat it as UTC.
                session.CreationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }
            value = reader.GetValue(mapping.ExpirationTime);
            if (value != DBNull.Value)
            {
                session.ExpirationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            return session;
        }

        /// <summary>
        /// Builds the one-column id table used by both GetAsync and DeleteAsync. Guid values pass
        /// through the helper unchanged, so Guid.Empty is sent as an ordinary id, not as NULL.
        /// </summary>
        private static DataTable GetDataTableFrom(IEnumerable<Guid> sessionIds)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("SessionId", typeof(Guid)) { AllowDBNull = false });

            foreach (var sessionId in sessionIds)
            {
                var row = dataTable.NewRow();
                row["SessionId"] = ReplaceMinDateWithDbNull(sessionId);
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Builds the token table-valued parameter for SetAsync, with the column order matching the
        /// procedure's table type. TokenType reuses the 500-character grant type limit. The
        /// 8000-character limits on AccessToken and RefreshToken are checked for each string as it
        /// is assigned below.
        /// </summary>
        private static DataTable GetDataTableFrom(IEnumerable<McTokenData> mcTokens)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("SessionId", typeof(Guid)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("McConnectionId", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("TokenId", typeof(string))
            { AllowDBNull = true, MaxLength = MaxTokenIdLength });
            dataTable.Columns.Add(new DataColumn("AccessToken", typeof(string))
            { AllowDBNull = true, MaxLength = AccessTokenMaxLength });
            dataTable.Columns.Add(new DataColumn("RefreshToken", typeof(string))
            { AllowDBNull = true, MaxLength = RefreshTokenMaxLength });
            dataTable.Columns.Add(new DataColumn("GrantType", typeof(string))
            { AllowDBNull = true, MaxLength = McGrantTypeMaxLength });
            dataTable.Columns.Add(new DataColumn("TokenType", typeof(string))
            { AllowDBNull = true, MaxLength = McGrantTypeMaxLength });
            dataTable.Columns.Add(new DataColumn("CreationTime", typeof(DateTime)) { AllowDBNull = true });
            dataTable.Columns.Add(new DataColumn("ExpirationTime", typeof(DateTime)) { AllowDBNull = true });

            foreach (McTokenData mcToken in mcTokens)
            {
                var row = dataTable.NewRow();
                row["SessionId"] = ReplaceMinDateWithDbNull(mcToken.SessionId);
                row["McConnectionId"] = ReplaceMinDateWithDbNull(mcToken.McConnectionId);
                row["TokenId"] = ReplaceMinDateWithDbNull(mcToken.TokenId);
                row["AccessToken"] = ReplaceMinDateWithDbNull(mcToken.AccessToken);
                row["RefreshToken"] = ReplaceMinDateWithDbNull(mcToken.RefreshToken);
                row["GrantType"] = ReplaceMinDateWithDbNull(mcToken.GrantType);
                row["TokenType"] = ReplaceMinDateWithDbNull(mcToken.TokenType);
                row["CreationTime"] = ReplaceMinDateWithDbNull(mcToken.CreationTime);
                row["ExpirationTime"] = ReplaceMinDateWithDbNull(mcToken.ExpirationTime);
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Looks up each session column's ordinal by name once, so ReadSessionDataFrom can index by
        /// number. Renaming a column in the procedure's output makes this lookup throw.
        /// </summary>
        private static SessionColumnMapping GetSessionColumnMapping(SqlDataReader reader)
        {
            return new SessionColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                UserId = reader.GetOrdinal("UserId"),
                HostId = reader.GetOrdinal("HostId"),
                McSessionId = reader.GetOrdinal("McSessionId"),
                McUserName = reader.GetOrdinal("McUserName"),
                McUserDomain = reader.GetOrdinal("McUserDomain"),
                CreationTime = reader.GetOrdinal("CreationTime"),
                ExpirationTime = reader.GetOrdinal("ExpirationTime")
            };
        }

        /// <summary>
        /// Normalizes values before they are sent. DateTime.MinValue and null both become
        /// DBNull.Value, DBNull.Value itself becomes null, and anything else is returned as given.
        /// For example, an int? hostId without a value boxes to null and becomes DBNull,
        /// DateTime.MinValue becomes DBNull, and a Guid or a DataTable comes back unchanged. The
        /// three cases cannot overlap, so their order does not change the result.
        /// </summary>
        private static object ReplaceMinDateWithDbNull(object parameter_value)
        {
            if (parameter_value is DateTime && ((DateTime)parameter_value) == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            if (parameter_value == null)
            {
                return DBNull.Value;
            }
            if (parameter_value == DBNull.Value)
            {
                return null;
            }

            return parameter_value;
        }

        /// <summary>
        /// Builds the two-column key table for DeleteMcTokensAsync. Each Tuple is deconstructed
        /// into its session id and connection id, and both columns reject DBNull.
        /// </summary>
        private static DataTable GetDataTableFrom(IEnumerable<Tuple<Guid, int>> mcTokenKeys)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("SessionId", typeof(Guid)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("McConnectionId", typeof(int)) { AllowDBNull = false });

            foreach (var (sessionId, mcConnectionId) in mcTokenKeys)
            {
                var row = dataTable.NewRow();
                row["SessionId"] = ReplaceMinDateWithDbNull(sessionId);
                row["McConnectionId"] = ReplaceMinDateWithDbNull(mcConnectionId);
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Looks up token column ordinals for whichever result set the reader is currently on.
        /// GetAsync uses it after NextResultAsync, and both single-set token queries use it too.
        /// </summary>
        private static McTokenColumnMapping GetMcTokenColumnMapping(SqlDataReader reader)
        {
            return new McTokenColumnMapping
            {
                SessionId = reader.GetOrdinal("SessionId"),
                McConnectionId = reader.GetOrdinal("McConnectionId"),
                TokenId = reader.GetOrdinal("TokenId"),
                AccessToken = reader.GetOrdinal("AccessToken"),
                RefreshToken = reader.GetOrdinal("RefreshToken"),
                GrantType = reader.GetOrdinal("GrantType"),
                TokenType = reader.GetOrdinal("TokenType"),
                CreationTime = reader.GetOrdinal("CreationTime"),
                ExpirationTime = reader.GetOrdinal("ExpirationTime")
            };
        }

        /// <summary>
        /// Mirrors ReadSessionDataFrom for token rows. SessionId is cast directly and must not be
        /// NULL. Each other column is copied only when it is not DBNull, so a NULL AccessToken
        /// leaves that property at its default.
        /// </summary>
        private static McTokenData ReadMcTokenDataFrom(SqlDataReader reader, McTokenColumnMapping mapping)
        {
            var mcToken = new McTokenData();
            mcToken.SessionId = (Guid) reader.GetValue(mapping.SessionId);
            var value = reader.GetValue(mapping.McConnectionId);
            if (value != DBNull.Value)
            {
                mcToken.McConnectionId = (int)value;
            }
            value = reader.GetValue(mapping.TokenId);
            if (value != DBNull.Value)
            {
                mcToken.TokenId = (string)value;
            }
            value = reader.GetValue(mapping.AccessToken);
            if (value != DBNull.Value)
            {
                mcToken.AccessToken = (string)value;
            }
            value = reader.GetValue(mapping.RefreshToken);
            if (value != DBNull.Value)
            {
                mcToken.RefreshToken = (string)value;
            }
            value = reader.GetValue(mapping.GrantType);
            if (value != DBNull.Value)
            {
                mcToken.GrantType = (string)value;
            }
            value = reader.GetValue(mapping.TokenType);
            if (value != DBNull.Value)
            {
                mcToken.TokenType = (string)value;
            }
            value = reader.GetValue(mapping.CreationTime);
            if (value != DBNull.Value)
            {
                // As with sessions, both timestamps are labelled UTC without conversion. A stored
                // 23:30 stays 23:30, now with Kind Utc.
                mcToken.CreationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }
            value = reader.GetValue(mapping.ExpirationTime);
            if (value != DBNull.Value)
            {
                mcToken.ExpirationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            return mcToken;
        }

        /// <summary>
        /// Holds the ordinals of the session result set's columns. It is filled by
        /// GetSessionColumnMapping and is valid only for the result set it was built from.
        /// </summary>
        internal class SessionColumnMapping
        {
            public int Id;
            public int UserId;
            public int HostId;
            public int McSessionId;
            public int McUserName;
            public int McUserDomain;
            public int CreationTime;
            public int ExpirationTime;
        }
        /// <summary>
        /// Holds the ordinals of a token result set's columns. GetAsync builds a new one after
        /// moving to the second result set instead of reusing the session mapping.
        /// </summary>
        internal class McTokenColumnMapping
        {
            public int SessionId;
            public int McConnectionId;
            public int TokenId;
            public int AccessToken;
            public int RefreshToken;
            public int GrantType;
            public int TokenType;
            public int CreationTime;
            public int ExpirationTime;
        }
    }
}
