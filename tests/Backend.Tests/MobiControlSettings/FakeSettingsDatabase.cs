using System.Data;
using Dratavo.Data.SqlClient;

namespace Backend.Tests.MobiControlSettings;

/// <summary>
/// Fake of the MobiControl database behind IDatabase: the GEN_Settings_* procedures over a
/// dictionary, and the DataKey table queries over a list of keys.
/// </summary>
public sealed class FakeSettingsDatabase : IDatabase, IStoredProcedureCollection
{
    public Dictionary<string, string> Settings { get; } = new();

    public List<(int Id, byte[] Key, int AlgorithmId)> DataKeys { get; } = new();

    public IStoredProcedureCollection StoredProcedures => this;

    public ICommand this[string name] => new Command(this, name);

    public ICommand CreateCommand(string commandText) => new Command(this, commandText);

    private sealed class Command(FakeSettingsDatabase database, string text) : ICommand, IParameterCollection
    {
        private readonly Dictionary<string, object> _parameters = new();

        public IParameterCollection Parameters => this;

        public void Add(string name, object value) => _parameters[name] = value;

        public void Add(string name, object value, SqlDbType type) => _parameters[name] = value;

        public int ExecuteNonQuery()
        {
            switch (text)
            {
                case "dbo.GEN_Settings_BulkModify":
                    var records = ((DataTable)_parameters["Records"]).Rows.Cast<DataRow>().ToList();
                    records.ForEach(row => database.Settings[(string)row["Name"]] = row["Data"] as string);
                    return records.Count;
                case "dbo.GEN_Settings_Delete":
                    return database.Settings.Remove((string)_parameters["Name"]) ? 1 : 0;
                default:
                    throw new InvalidOperationException(text);
            }
        }

        public T ExecuteReader<T>(Func<IDataReader, T> handler)
        {
            var table = new DataTable();
            if (text.StartsWith("dbo.GEN_Settings_"))
            {
                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("Data", typeof(string));
                foreach (var setting in database.Settings.Where(s => text != "dbo.GEN_Settings_Get" || s.Key == (string)_parameters["Name"]))
                    table.Rows.Add(setting.Key, setting.Value);
            }
            else
            {
                table.Columns.Add("DataKeyId", typeof(int));
                table.Columns.Add("EncryptionKey", typeof(byte[]));
                table.Columns.Add("EncryptionAlgorithmId", typeof(int));
                foreach (var key in database.DataKeys.OrderByDescending(k => k.Id)
                    .Where(k => !_parameters.TryGetValue("DataKeyId", out var id) || k.Id == (int)id))
                    table.Rows.Add(key.Id, key.Key, key.AlgorithmId);
            }
            using var reader = table.CreateDataReader();
            return handler(reader);
        }
    }
}
