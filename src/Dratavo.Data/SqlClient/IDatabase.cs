namespace Dratavo.Data.SqlClient
{
    /// <summary>
    /// A database reached through commands: stored procedures by name, or SQL text.
    /// </summary>
    public interface IDatabase
    {
        /// <summary>
        /// Gives a new stored procedure command for each name asked for.
        /// </summary>
        IStoredProcedureCollection StoredProcedures { get; }

        ICommand CreateCommand(string commandText);

        ICommand CreateStoredProcedureCommand(string commandText) => StoredProcedures[commandText];
    }
}
