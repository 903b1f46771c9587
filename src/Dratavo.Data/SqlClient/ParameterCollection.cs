using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.Data.SqlClient
{
    internal class ParameterCollection(Options options) : IParameterCollection
    {
        private readonly List<SqlParameter> _parameters = [];

        public void Add(string name, object value) => _parameters.Add(new SqlParameter("@" + name, options.Guard(value)));

        public void Add(string name, object value, SqlDbType type)
            => _parameters.Add(new SqlParameter("@" + name, type) { Value = options.Guard(value) });

        internal void CopyTo(SqlCommand command) => command.Parameters.AddRange(_parameters.Select(p => (SqlParameter)((ICloneable)p).Clone()).ToArray());
    }
}
