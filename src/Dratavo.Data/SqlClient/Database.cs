using System.Data;

namespace Dratavo.Data.SqlClient
{
    /// <summary>
    /// SQL Server database: each command opens its own connection from the connection string.
    /// </summary>
    public class Database : IDatabase
    {
        public Database(Options options)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            StoredProcedures = new StoredProcedureCollection(this);
        }

        public Options Options { get; }

        public IStoredProcedureCollection StoredProcedures { get; }

        public ICommand CreateCommand(string commandText) => new Command(Options, commandText, CommandType.Text);

        public ICommand CreateStoredProcedureCommand(string commandText) => new Command(Options, commandText, CommandType.StoredProcedure);

        private sealed class StoredProcedureCollection(Database database) : IStoredProcedureCollection
        {
            public ICommand this[string name] => database.CreateStoredProcedureCommand(name);
        }
    }
}
