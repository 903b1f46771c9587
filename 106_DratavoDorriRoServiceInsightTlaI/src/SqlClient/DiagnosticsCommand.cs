/*
 * Decorates an ICommand so that each execution is timed and logged. Every execute method starts a
 * Stopwatch, forwards the call unchanged to the inner command, and logs the elapsed time in a
 * finally block. The duration is therefore logged whether the inner call returns or throws. Async
 * methods await the inner task inside the try block, so the time covers the whole operation and
 * not just its start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.TlaInfrastructure.SqlClient
{
    internal class DiagnosticsCommand : ICommand
    {
        /// <summary>
        /// The command that does the real work; this wrapper adds only timing and logging.
        /// </summary>
        private readonly ICommand innerCommand;
        /// <summary>
        /// Used only in the log message. It is the same text used to create the inner command, so
        /// it holds either plain SQL or a stored procedure name.
        /// </summary>
        private readonly string commandText;

        /// <summary>
        /// A single logger is shared by all instances and named after this type, so log4net
        /// configuration can filter or level its output separately.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DiagnosticsCommand));

        public DiagnosticsCommand(ICommand innerCommand, string commandText)
        {
            this.innerCommand = innerCommand;
            this.commandText = commandText;
        }

        /// <summary>
        /// Delegates to the inner command's collection, so no parameter state lives in this
        /// wrapper.
        /// </summary>
        public IParameterCollection Parameters => this.innerCommand.Parameters;

        /// <summary>
        /// Both the getter and the setter go straight to the inner command, and null passes through
        /// as is.
        /// </summary>
        public TimeSpan? Timeout
        {
            get => this.innerCommand.Timeout;
            set => this.innerCommand.Timeout = value;
        }

        public IReadOnlyCollection<T> ExecuteCollection<T>(Func<IDataRecord, T> handler)
        {
            // The stopwatch starts before the inner call, so the logged time includes everything
            // that call does, including any handler callbacks it makes.
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return this.innerCommand.ExecuteCollection(handler);
            }
            finally
            {
                // The log call sits in finally so that failing commands are logged too. If the
                // logging call itself throws, its exception replaces the one from the command.
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // The inner task is awaited inside try so the stopwatch keeps running until the
                // task completes. Returning the task without awaiting would log a near-zero time
                // and would not cover failures.
                return await this.innerCommand.ExecuteCollectionAsync(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// Cancellation still reaches finally. It is logged with the time that passed until the
        /// cancellation surfaced.
        /// </summary>
        public async Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler,
            CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteCollectionAsync(handler, cancellationToken);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// The affected-row count from the inner command is returned unchanged.
        /// </summary>
        public int ExecuteNonQuery()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return this.innerCommand.ExecuteNonQuery();
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<int> ExecuteNonQueryAsync()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteNonQueryAsync();
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteNonQueryAsync(cancellationToken);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// Follows the same timing pattern, and the handler's result is returned as is.
        /// </summary>
        public T ExecuteReaderNonTransform<T>(Func<IDataReader, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return this.innerCommand.ExecuteReaderNonTransform(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteReaderNonTransformAsync<T>(Func<IDataReader, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteReaderNonTransformAsync(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// This overload has nothing to return, so the logged time covers only the inner call and
        /// any handler work that runs within it.
        /// </summary>
        public void ExecuteReader(Action<IDataReader> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                this.innerCommand.ExecuteReader(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task ExecuteReaderAsync(Action<IDataReader> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                await this.innerCommand.ExecuteReaderAsync(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// The token is forwarded to the inner command and is not checked here, so cancellation
        /// behavior is entirely the inner command's.
        /// </summary>
        public async Task ExecuteReaderAsync(Action<IDataReader> handler, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                await this.innerCommand.ExecuteReaderAsync(handler, cancellationToken);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public T ExecuteReader<T>(Func<IDataReader, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return this.innerCommand.ExecuteReader(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteReaderAsync(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteReaderAsync(handler, cancellationToken);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// Follows the same pattern for a single-record read. The handler's result, whatever the
        /// inner command yields, passes straight through.
        /// </summary>
        public T ExecuteRecord<T>(Func<IDataRecord, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return this.innerCommand.ExecuteRecord(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteRecordAsync(handler);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteRecordAsync(handler, cancellationToken);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// The type argument is forwarded unchanged, so the inner command decides how the scalar
        /// becomes T.
        /// </summary>
        public T ExecuteScalar<T>()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return this.innerCommand.ExecuteScalar<T>();
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteScalarAsync<T>()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteScalarAsync<T>();
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        public async Task<T> ExecuteScalarAsync<T>(CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await this.innerCommand.ExecuteScalarAsync<T>(cancellationToken);
            }
            finally
            {
                this.LogCommandDuration(stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// Formats the milliseconds with the invariant culture and the pattern "#,###", which
        /// rounds to a whole number with comma group separators. For example, 1234.6 ms becomes
        /// "1,235". Values under half a millisecond round to zero and print as nothing, because #
        /// shows no digit for zero.
        /// </summary>
        private void LogCommandDuration(TimeSpan duration)
        {
            var totalMilliseconds = duration.TotalMilliseconds.ToString("#,###", CultureInfo.InvariantCulture);
            // The SQL text is bright yellow and the number bright magenta. The escape sequences
            // are part of the message itself, so every log appender receives them, not only the
            // console.
            log.Info(
                $"Executed SQL {this.commandText.ForegroundColor(ConsoleColor.Yellow)} in {totalMilliseconds.ForegroundColor(ConsoleColor.Magenta)} ms");
        }
    }
}
