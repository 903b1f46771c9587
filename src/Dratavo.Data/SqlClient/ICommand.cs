using System.Data;

namespace Dratavo.Data.SqlClient
{
    public interface ICommand
    {
        IParameterCollection Parameters { get; }

        int ExecuteNonQuery();

        /// <summary>
        /// Runs the command and hands the open reader to <paramref name="handler"/>; its result is
        /// returned once the reader is closed.
        /// </summary>
        T ExecuteReader<T>(Func<IDataReader, T> handler);
    }
}
