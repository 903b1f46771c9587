using System;
using System.Collections.Generic;
using System.Data;
using Dratavo.Data.SqlClient;

namespace Backend.Tests.Insight;

/// <summary>
/// Answers stored procedures with the scalar or the table set for their name and records the parameters each call was given.
/// </summary>
public sealed class FakeInsightDatabase : IDatabase, IStoredProcedureCollection
{
    public Dictionary<string, object> Scalars { get; } = new();

    public Dictionary<string, DataTable> Tables { get; } = new();

    public List<(string Name, Dictionary<string, object> Parameters)> Calls { get; } = new();

    public IStoredProcedureCollection StoredProcedures => this;

    public ICommand this[string name] => new Command(this, name);

    public ICommand CreateCommand(string commandText) => new Command(this, commandText);

    private sealed class Command(FakeInsightDatabase database, string name) : ICommand, IParameterCollection
    {
        private readonly Dictionary<string, object> _parameters = new();

        public IParameterCollection Parameters => this;

        public void Add(string parameterName, object value) => _parameters[parameterName] = value;

        public void Add(string parameterName, object value, SqlDbType type) => _parameters[parameterName] = value;

        public int ExecuteNonQuery()
        {
            database.Calls.Add((name, _parameters));
            return 1;
        }

        public T ExecuteReader<T>(Func<IDataReader, T> handler)
        {
            if (!database.Tables.TryGetValue(name, out var table))
            {
                throw new NotSupportedException(name);
            }

            database.Calls.Add((name, _parameters));
            return handler(table.CreateDataReader());
        }

        public T ExecuteScalar<T>()
        {
            database.Calls.Add((name, _parameters));
            return database.Scalars.TryGetValue(name, out var value) ? (T)value : default;
        }
    }
}
