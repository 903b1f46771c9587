namespace Dratavo.DorriRo.Framework.Core
{
    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using System;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Extends the base log4net implementation to add additional log levels and log methods useful to this application.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Get's the current <see cref="Level"/> of the specified logger.
        /// </summary>
        /// <param name="log">The log to find the level from.</param>
        /// <returns>The level the specified logger uses.</returns>
        public static Level GetLogLevel(this ILog log)
        {
            // A null logger reports Off rather than throwing.
            if (log == null)
            {
                return Level.Off;
            }

            // Checked from the most detailed level down, so the first enabled level is the lowest
            // one the logger accepts.
            if (log.IsVerboseEnabled())
            {
                return Level.Verbose;
            }

            if (log.IsTraceEnabled())
            {
                return Level.Trace;
            }

            if (log.IsDebugEnabled)
            {
                return Level.Debug;
            }

            if (log.IsInfoEnabled)
            {
                return Level.Info;
            }

            if (log.IsWarnEnabled)
            {
                return Level.Warn;
            }

            if (log.IsErrorEnabled)
            {
                return Level.Error;
            }

            // Fatal-only loggers are reported as Fatal.
            if (log.IsFatalEnabled)
            {
                return Level.Fatal;
            }

            return Level.Off;
        }

        /// <summary>
        /// Determines whether trace logging is enabled for this element.
        /// This adds support for <see cref="Level.Trace"/> log levels to be used.
        /// </summary>
        /// <param name="log">The log to determine trace logging from</param>
        /// <returns>True if the logger has trace logging enabled; otherwise false.</returns>
        public static bool IsTraceEnabled(this ILoggerWrapper log)
        {
            if (log == null)
            {
                return false;
            }

            // Asks the underlying logger directly, because ILog has no trace flag.
            return log.Logger.IsEnabledFor(Level.Trace);
        }

        /// <summary>
        /// Determines whether verbose logging is enabled for this element.
        /// </summary>
        /// <param name="log">The log to determine verbose logging from</param>
        /// <returns>True if the logger has verbose logging enabled; otherwise false.</returns>
        public static bool IsVerboseEnabled(this ILoggerWrapper log)
        {
            if (log == null)
            {
                return false;
            }

            return log.Logger.IsEnabledFor(Level.Verbose);
        }

        /// <summary>
        /// Writes a trace message marking the beginning of a block to the logger.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <returns>A scope that writes the block's end marker when disposed.</returns>
        public static IDisposable TraceBegin(this ILoggerWrapper log)
        {
            // The opening brace written at trace level marks the start of a block for readers of
            // the log.
            Trace(log, "{");
            return new TraceScope(log);
        }

        /// <summary>
        /// Writes a trace message marking the end of a block to the logger.
        /// </summary>
        /// <param name="log">The log.</param>
        public static void TraceEnd(this ILoggerWrapper log)
        {
            Trace(log, "}");
        }

        /// <summary>
        /// Writes a verbose message to the logger.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public static void Verbose(this ILoggerWrapper log, string message, Exception exception)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (!log.IsVerboseEnabled())
            {
                return;
            }

            // Passed to log4net as the boundary type so caller location is taken from the frame
            // above this class, not from this helper.
            System.Type stackFrameDeclaringType = MethodBase.GetCurrentMethod().DeclaringType;
            log.Logger.Log(stackFrameDeclaringType, Level.Verbose, message, exception);
        }

        /// <summary>
        /// Writes a verbose message to the logger.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="message">The message.</param>
        public static void Verbose(this ILoggerWrapper log, object message)
        {
            if (message == null)
            {
                return;
            }

            Verbose(log, message.ToString(), null);
        }

        /// <summary>
        /// Writes a verbose message to the logger formated with the provided arguments.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="format">The message format.</param>
        /// <param name="args">The arguments for the format.</param>
        public static void VerboseFormat(this ILoggerWrapper log, string format, params object[] args)
        {
            // Here a null log returns quietly, while Verbose with a null log throws
            // ArgumentNullException.
            if ((format == null) || !log.IsVerboseEnabled())
            {
                return;
            }

            var message = format;
            try
            {
                // On a bad format the raw format string is logged without the arguments rather
                // than throwing.
                message = string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                // Ignore
            }

            Verbose(log, message, null);
        }

        /// <summary>
        /// Writes a trace message to the logger.
        /// </summary>
        /// <param name="log">The log to write to.</param>
        /// <param name="message">The message to write.</param>
        private static void Trace(this ILoggerWrapper log, string message)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (!log.IsTraceEnabled())
            {
                return;
            }

            System.Type stackFrameDeclaringType = MethodBase.GetCurrentMethod().DeclaringType;
            log.Logger.Log(stackFrameDeclaringType, Level.Trace, message, null);
        }

        /// <summary>
        /// Logs the exception, logging each inner exception of an aggregate exception separately.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="exception">The exception.</param>
        public static void LogException(this ILog log, Exception exception)
        {
            if (exception == null || log == null)
            {
                return;
            }

            // Flatten unwraps nested aggregates, so each leaf exception is logged once with its
            // own stack trace.
            if (exception is AggregateException aggregateException)
            {
                // since aggregate exception only displays one line
                // https://stackoverflow.com/questions/21281099/why-does-aggregateexception-tostring-only-returns-single-line
                // we need to flatten and log the inners
                var flattenedAggregateException = aggregateException.Flatten();
                log.Error("AggregateException thrown.  inner exceptions also will be logged", flattenedAggregateException);
                var itemCount = flattenedAggregateException.InnerExceptions.Count;
                var count = 0;
                foreach (var innerException in flattenedAggregateException.InnerExceptions)
                {
                    // The counter is 1-based, e.g. "Inner exception 1 of 3".
                    log.Error($"Inner exception {++count} of {itemCount}", innerException);
                }
            }
            else
            {
                log.Error("Exception thrown", exception);
            }
        }
    }
}
