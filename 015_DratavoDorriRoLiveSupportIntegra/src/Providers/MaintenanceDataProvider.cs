/*
 * Runs the `dbo.RunMaintenance` stored procedure on a new connection for each call and returns the
 * integer in the first column of the first row. The connection and command are disposed when the
 * call ends.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Providers
{
    internal class MaintenanceDataProvider(string connectionString) : IMaintenanceDataProvider
    {
        private const string MaintenanceStoredProcedure = "dbo.RunMaintenance";

        private readonly string _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));

        public async Task<int> RunMaintenance(int timeoutInSec, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();

            // The timeout is given in seconds; with `SqlCommand`, 0 means no limit.
            command.CommandTimeout = timeoutInSec;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = MaintenanceStoredProcedure;

            // The unboxing cast requires the procedure to return an `int` in its first column.
            return (int)(await command.ExecuteScalarAsync(cancellationToken));
        }
    }
}
