using System.Data;

namespace Dratavo.Data.SqlClient
{
    /// <summary>
    /// Parameters of a command, named without the leading '@'.
    /// </summary>
    public interface IParameterCollection
    {
        void Add(string name, object value);

        void Add(string name, object value, SqlDbType type);

        void Add<T>(string name, T value, SqlDbType type) => Add(name, (object)value, type);

        /// <summary>
        /// An output parameter; <paramref name="value"/> receives its value after the command has run.
        /// </summary>
        void Add<T>(string name, out Ref<T> value, SqlDbType type)
        {
            value = new Ref<T>();
            Add(name, null, type);
        }
    }
}
