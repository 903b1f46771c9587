namespace Dratavo.MobiControl.Contracts.PublicApi.Logs
{
    /// <summary>
    /// Represents the count for a specific combination of severity and source
    /// </summary>
    public class LogEntryCount
    {
        /// <summary>
        /// Gets or sets the log severity of this log entry
        /// </summary>
        /// <value>
        /// The log severity.
        /// </value>
        public LogSeverity LogSeverity { get; set; }

        /// <summary>
        /// Gets or sets the log source of this log entry
        /// </summary>
        /// <value>
        /// The log source.
        /// </value>
        public LogSource LogSource { get; set; }

        /// <summary>
        /// Gets or sets the number of logs with the given severity and source.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count { get; set; }
    }
}
