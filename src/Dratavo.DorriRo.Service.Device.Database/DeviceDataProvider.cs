using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// Reads and writes the managed devices of the device database through its im_*Device stored procedures.
    /// </summary>
    public sealed class DeviceDataProvider : IDeviceDataProvider
    {
        private readonly string connectionString;

        public DeviceDataProvider(string connectionString)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public async Task<DeviceData> GetAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = Procedure(connection, "im_GetDevice");
            command.Parameters.AddWithValue("@deviceId", deviceId);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            if (!await reader.ReadAsync(cancellationToken))
            {
                return null;
            }

            return new DeviceData
            {
                DeviceId = reader["DeviceId"] as string,
                DeviceName = reader["DeviceName"] as string,
                Family = reader["Family"] as string,
                McConnectionId = reader["McConnectionId"] as int?,
                McDeviceId = reader["McDeviceId"] as string,
                LastCheckIn = reader["LastCheckIn"] as DateTime?,
            };
        }

        public async Task<int> TryInsertAsync(DeviceData value, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = Procedure(connection, "im_TryAddDevice");
            AddColumns(command, value, DeviceDataColumns.None);
            return await command.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task UpdateAsync(DeviceData value, DeviceDataColumns ignoreColumns, CancellationToken cancellationToken = default)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = Procedure(connection, "im_UpdateDevice");
            AddColumns(command, value, ignoreColumns);
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        public void Update(DeviceData value, DeviceDataColumns ignoreColumns) => UpdateAsync(value, ignoreColumns).GetAwaiter().GetResult();

        private static SqlCommand Procedure(SqlConnection connection, string name)
        {
            var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = name;
            return command;
        }

        /// <summary>
        /// The device id always; each other column unless ignoreColumns names it.
        /// </summary>
        private static void AddColumns(SqlCommand command, DeviceData value, DeviceDataColumns ignoreColumns)
        {
            ArgumentNullException.ThrowIfNull(value);
            command.Parameters.AddWithValue("@deviceId", value.DeviceId);
            Add(command, ignoreColumns, DeviceDataColumns.DeviceName, "@deviceName", value.DeviceName);
            Add(command, ignoreColumns, DeviceDataColumns.Family, "@family", value.Family);
            Add(command, ignoreColumns, DeviceDataColumns.McConnectionId, "@mcConnectionId", value.McConnectionId);
            Add(command, ignoreColumns, DeviceDataColumns.McDeviceId, "@mcDeviceId", value.McDeviceId);
            Add(command, ignoreColumns, DeviceDataColumns.LastCheckIn, "@lastCheckIn", value.LastCheckIn);
        }

        private static void Add(SqlCommand command, DeviceDataColumns ignoreColumns, DeviceDataColumns column, string name, object value)
        {
            if ((ignoreColumns & column) == 0)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
        }
    }
}
