using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.Data.SqlClient
{
    /// <summary>
    /// One SQL text or stored procedure call; every Execute opens a connection, runs it and closes it again.
    /// </summary>
    internal class Command(Options options, string commandText, CommandType commandType) : ICommand
    {
        private readonly ParameterCollection _parameters = new(options);

        public IParameterCollection Parameters => _parameters;

        public TimeSpan? Timeout { get; set; }

        public int ExecuteNonQuery() => Run(command => command.ExecuteNonQuery());

        public Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
            => RunAsync(command => command.ExecuteNonQueryAsync(cancellationToken), cancellationToken);

        public T ExecuteReader<T>(Func<IDataReader, T> handler)
            => Run(command =>
            {
                using var reader = command.ExecuteReader();
                return handler(reader);
            });

        public Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler, CancellationToken cancellationToken)
            => RunAsync(async command =>
            {
                await using var reader = await command.ExecuteReaderAsync(cancellationToken);
                return handler(reader);
            }, cancellationToken);

        public T ExecuteScalar<T>() => ConvertScalar<T>(Run(command => command.ExecuteScalar()));

        public async Task<T> ExecuteScalarAsync<T>(CancellationToken cancellationToken)
            => ConvertScalar<T>(await RunAsync(command => command.ExecuteScalarAsync(cancellationToken), cancellationToken));

        private static T ConvertScalar<T>(object value)
            => value is null or DBNull ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));

        private SqlCommand CreateSqlCommand(SqlConnection connection)
        {
            var command = new SqlCommand(commandText, connection) { CommandType = commandType };
            if (Timeout.HasValue)
            {
                command.CommandTimeout = (int)Math.Ceiling(Timeout.Value.TotalSeconds);
            }

            _parameters.CopyTo(command);
            return command;
        }

        private T Run<T>(Func<SqlCommand, T> execute)
        {
            using var connection = new SqlConnection(options.ConnectionString);
            connection.Open();
            using var command = CreateSqlCommand(connection);
            var result = execute(command);
            _parameters.ReadOutputs(command);
            return result;
        }

        private async Task<T> RunAsync<T>(Func<SqlCommand, Task<T>> execute, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(options.ConnectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = CreateSqlCommand(connection);
            var result = await execute(command);
            _parameters.ReadOutputs(command);
            return result;
        }
    }
}
