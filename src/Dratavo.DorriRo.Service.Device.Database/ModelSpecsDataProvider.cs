using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// Reads the model specifications of the device database through its im_GetModelSpecs stored procedure
    /// (one row per specification: Name, Value).
    /// </summary>
    public sealed class ModelSpecsDataProvider : IModelSpecsDataProvider
    {
        private readonly string connectionString;

        public ModelSpecsDataProvider(string connectionString)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public async Task<IDictionary<string, string>> GetModelSpecsAsync(string manufacturer, string model, string osVersion, CancellationToken cancellationToken)
        {
            var specs = new Dictionary<string, string>();
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_GetModelSpecs";
            command.Parameters.AddWithValue("@manufacturer", manufacturer);
            command.Parameters.AddWithValue("@model", model);
            command.Parameters.AddWithValue("@osVersion", (object)osVersion ?? DBNull.Value);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                specs[(string)reader["Name"]] = reader["Value"] as string;
            }

            return specs;
        }
    }
}
