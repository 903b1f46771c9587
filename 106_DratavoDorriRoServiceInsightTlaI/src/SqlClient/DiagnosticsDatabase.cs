/*
 * Extends the base Database so that commands handed out through the IDatabase interface are
 * wrapped in DiagnosticsCommand and have their execution time logged. The connection-string
 * constructor first builds Options with DBNull and DateTime type guards registered, then chains to
 * the Options constructor.
 */
using Dratavo.Data.SqlClient;
using Dratavo.Data.SqlClient.TypeGuards;

namespace Dratavo.DorriRo.Service.Insight.TlaInfrastructure.SqlClient
{
    public class DiagnosticsDatabase : Database, IDatabase
    {
        public DiagnosticsDatabase(string connectionString)
            : this(CreateOptions(connectionString))
        {
        }

        public DiagnosticsDatabase(Options options)
            : base(options)
        {
        }

        /// <summary>
        /// This is an explicit interface implementation, so only code holding an IDatabase
        /// reference reaches this wrapper.
        /// </summary>
        ICommand IDatabase.CreateCommand(string commandText)
        {
            var command = base.CreateCommand(commandText);
            return new DiagnosticsCommand(command, commandText);
        }

        ICommand IDatabase.CreateStoredProcedureCommand(string commandText)
        {
            var command = base.CreateStoredProcedureCommand(commandText);
            return new DiagnosticsCommand(command, commandText);
        }

        /// <summary>
        /// It must be static because it runs inside the constructor initializer, before any
        /// instance exists.
        /// </summary>
        private static Options CreateOptions(string connectionString)
        {
            var options = new Options(connectionString);
            options.RegisterTypeGuard(new DBNullGuard());
            options.RegisterTypeGuard(new DateTimeGuard());

            return options;
        }
    }
}
