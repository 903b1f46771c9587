using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <summary>
    /// The token server's stored grants in the account database, through its stored procedures.
    /// </summary>
    public sealed class SqlPersistedGrantDataProvider : IPersistedGrantDataProvider
    {
        private readonly string m_connectionString;

        public SqlPersistedGrantDataProvider(string connectionString)
        {
            m_connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>Deletes the grants whose expiration is before the given time (rows without one stay).</summary>
        public async Task DeleteByExpiryAsync(DateTime expiredBefore, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(m_connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_DeletePersistedGrantsByExpiry";
            command.Parameters.AddWithValue("@expiredBefore", expiredBefore);
            await command.ExecuteNonQueryAsync(cancellationToken);
        }
    }
}
