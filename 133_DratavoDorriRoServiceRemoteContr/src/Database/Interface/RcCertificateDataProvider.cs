using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.RemoteControl.Database.Interface
{
    /// <summary>
    /// The MobiControl remote control certificate stored (encrypted) per MobiControl connection in
    /// the remote control database.
    /// </summary>
    public sealed class RcCertificateDataProvider
    {
        private readonly string _connectionString;

        public RcCertificateDataProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>Adds or replaces the certificate of the MobiControl connection.</summary>
        public async Task UpsertAsync(int mcConnectionId, string encryptedCertData, string encryptedKeyData)
        {
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("rc_UpsertMcCertificate", connection) { CommandType = CommandType.StoredProcedure };
            command.Parameters.Add("@McConnectionId", SqlDbType.Int).Value = mcConnectionId;
            command.Parameters.Add("@CertData", SqlDbType.NVarChar, -1).Value = encryptedCertData;
            command.Parameters.Add("@KeyData", SqlDbType.NVarChar, -1).Value = encryptedKeyData;
            await connection.OpenAsync();
            await command.ExecuteNonQueryAsync();
        }
    }
}
