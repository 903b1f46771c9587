using System.Globalization;

namespace Dratavo.Comm
{
    /// <summary>
    /// Process-wide log of the comm library; entries go to the writer set in <see cref="LogWriter"/>
    /// and are dropped while none is set.
    /// </summary>
    public static partial class Log
    {
        /// <summary>
        /// Receives the log entries of the comm library.
        /// </summary>
        public interface ILogWriter
        {
            void WriteLogEntry(LogType type, string message, DateTime timeStamp, string categories = null);
        }

        /// <summary>
        /// Kinds of log entries, from the least to the most severe, then the traffic kinds;
        /// Information and Warn are other names of Info and Warning.
        /// </summary>
        public enum LogType
        {
            Debug,
            Info,
            Event,
            Notice,
            Warning,
            Unexpected,
            Error,
            Fatal,
            Message,
            CommAll,
            Communication,
            Performance,
            Information = Info,
            Warn = Warning
        }

        /// <summary>
        /// Gets or sets the writer every entry is handed to.
        /// </summary>
        public static ILogWriter LogWriter { get; set; }

        /// <summary>
        /// Gets or sets the lowest kind written; kinds listed before it are dropped.
        /// </summary>
        public static LogType LogLevel { get; set; } = LogType.Debug;

        public static void Debug(string format, params object[] args) => Write(LogType.Debug, format, args);

        public static void Info(string format, params object[] args) => Write(LogType.Info, format, args);

        public static void Event(string format, params object[] args) => Write(LogType.Event, format, args);

        public static void Warning(string format, params object[] args) => Write(LogType.Warning, format, args);

        public static void Error(string format, params object[] args) => Write(LogType.Error, format, args);

        public static void Fatal(string format, params object[] args) => Write(LogType.Fatal, format, args);

        /// <summary>
        /// Writes one entry; without arguments the text is taken as is, so braces in it need no
        /// escaping, and arguments that the text has no place for are appended.
        /// </summary>
        public static void Write(LogType type, string format, params object[] args)
        {
            var writer = LogWriter;
            if (writer == null || type < LogLevel)
            {
                return;
            }

            string message = format ?? string.Empty;
            if (args != null && args.Length > 0 && !message.Contains('{'))
            {
                message += " " + string.Join(" ", args);
            }
            else if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(CultureInfo.InvariantCulture, message, args);
                }
                catch (FormatException)
                {
                    message += " " + string.Join(" ", args);
                }
            }

            writer.WriteLogEntry(type, message, DateTime.Now);
        }
    }
}
