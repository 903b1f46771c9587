namespace Dratavo.MobiControl.Contracts.PublicApi.Logs
{
    /// <summary>
    /// Represents a log event and its corresponding description
    /// </summary>
    public class LogEventDescriptor
    {
        /// <summary>
        /// The internal id of the event
        /// </summary>
        public int EventId { get; set; }

        /// <summary>
        /// The unique name of the event
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// The user-friendly message that describes the event
        /// </summary>
        public string EventAlertMessage { get; set; }
    }
}
