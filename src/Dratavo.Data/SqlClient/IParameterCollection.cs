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
    }
}
