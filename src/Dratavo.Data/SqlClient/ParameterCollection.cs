using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.Data.SqlClient
{
    internal class ParameterCollection(Options options) : IParameterCollection
    {
        private readonly List<SqlParameter> _parameters = [];
        private readonly List<Action<SqlParameterCollection>> _outputs = [];

        public void Add(string name, object value) => _parameters.Add(new SqlParameter("@" + name, options.Guard(value)));

        public void Add(string name, object value, SqlDbType type)
            => _parameters.Add(new SqlParameter("@" + name, type) { Value = options.Guard(value) });

        public void Add<T>(string name, out Ref<T> value, SqlDbType type)
        {
            var reference = value = new Ref<T>();
            _parameters.Add(new SqlParameter("@" + name, type) { Direction = ParameterDirection.Output });
            _outputs.Add(parameters => reference.Value = parameters["@" + name].Value is T result ? result : default);
        }

        internal void ReadOutputs(SqlCommand command) => _outputs.ForEach(output => output(command.Parameters));

        internal void CopyTo(SqlCommand command) => command.Parameters.AddRange(_parameters.Select(p => (SqlParameter)((ICloneable)p).Clone()).ToArray());
    }
}
