using Dratavo.Data.SqlClient;

namespace Dratavo.SensitiveDataProtection
{
    /// <summary>
    /// Reads data keys from the DataKey table; the newest key encrypts, any stored key decrypts.
    /// </summary>
    public class DataKeyService : IDataKeyService
    {
        private readonly IDatabase _database;

        public DataKeyService(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <exception cref="InvalidOperationException">No key is stored.</exception>
        public DataKey GetKey()
        {
            var command = _database.CreateCommand("SELECT TOP 1 DataKeyId, EncryptionKey, EncryptionAlgorithmId FROM DataKey ORDER BY DataKeyId DESC");
            return ReadKey(command) ?? throw new InvalidOperationException("No data key is stored.");
        }

        /// <exception cref="KeyNotFoundException">No key has this id.</exception>
        public DataKey GetKey(int id)
        {
            var command = _database.CreateCommand("SELECT DataKeyId, EncryptionKey, EncryptionAlgorithmId FROM DataKey WHERE DataKeyId = @DataKeyId");
            command.Parameters.Add("DataKeyId", id);
            return ReadKey(command) ?? throw new KeyNotFoundException($"Data key {id} not found.");
        }

        private static DataKey ReadKey(ICommand command)
        {
            return command.ExecuteReader(reader => reader.Read()
                ? new DataKey(reader.GetInt32(0), (byte[])reader.GetValue(1), Convert.ToInt32(reader.GetValue(2)))
                : null);
        }
    }
}
