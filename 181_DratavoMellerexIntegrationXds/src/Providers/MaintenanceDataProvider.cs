/*
 * Runs the stored procedure dbo.RunMaintenance on a newly opened connection and returns the first
 * column of its first row as an int, which is taken as the count of closed sessions.
 */
using Microsoft.Data.SqlClient;

using Dratavo.Mellerex.Integration.Xds.Interfaces;

using System.Data;

namespace Dratavo.Mellerex.Integration.Xds.Providers
{
    /// <inheritdoc />
    internal class MaintenanceDataProvider : IMaintenanceDataProvider
    {
        private readonly string _connectionString;

        public MaintenanceDataProvider(string connectionString)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public async Task<int> RunMaintenance(int timeoutInSec, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandTimeout = timeoutInSec;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RunMaintenance";

            // The cast throws if the procedure returns no rows, a null or a non-int value. A
            // timeoutInSec of 0 lets the command wait without limit.
            var sessionsClosed = (int)(await command.ExecuteScalarAsync(cancellationToken))!;
            return sessionsClosed;
        }
    }
}
