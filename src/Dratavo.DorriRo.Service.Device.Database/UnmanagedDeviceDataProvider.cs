using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// Reads and writes the unmanaged devices of the device database through its im_*UnmanagedDevice stored procedures.
    /// </summary>
    public sealed class UnmanagedDeviceDataProvider : IUnmanagedDeviceDataProvider
    {
        private readonly string connectionString;

        public UnmanagedDeviceDataProvider(string connectionString)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public void Insert(UnmanagedDeviceData value)
        {
            ArgumentNullException.ThrowIfNull(value);
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_AddUnmanagedDevice";
            command.Parameters.AddWithValue("@deviceId", value.DeviceId);
            command.Parameters.AddWithValue("@deviceName", value.DeviceName);
            command.ExecuteNonQuery();
        }

        public IEnumerable<UnmanagedDeviceData> GetByDeviceId(string deviceId)
        {
            var devices = new List<UnmanagedDeviceData>();
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_GetUnmanagedDevice";
            command.Parameters.AddWithValue("@deviceId", deviceId);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                devices.Add(new UnmanagedDeviceData { DeviceId = reader["DeviceId"] as string, DeviceName = reader["DeviceName"] as string });
            }

            return devices;
        }
    }
}
