using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Logs
{
    /// <summary>
    /// Represents a log entry
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Gets or sets the timestamp associated with this log entry
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the log severity of this log entry
        /// </summary>
        /// <value>
        /// The log severity.
        /// </value>
        public LogSeverity LogSeverity { get; set; }

        /// <summary>
        /// Gets or sets the message of this log entry
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the log source of this log entry
        /// </summary>
        /// <value>
        /// The log source.
        /// </value>
        public LogSource LogSource { get; set; }

        /// <summary>
        /// Gets or sets the name of the source
        /// </summary>
        /// <value>
        /// The name of the source
        /// </value>
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets the name of the device
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the device 
        /// </summary>
        /// <value>
        /// The identifier of the device.
        /// </value>
        public string DeviceId { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the event
        /// </summary>
        /// <value>
        /// The identifier of the event.
        /// </value>
        public int EventId { get; set; }
    }
}
