namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    /// <summary>
    /// Represents a schedule or recurrence that triggers an email.
    /// </summary>
    public class EmailSchedule
    {
        /// <summary>
        /// The type of schedule.
        /// </summary>
        public EmailScheduleType ScheduleType { get; set; }

        /// <summary>
        /// Start time hours.
        /// </summary>
        public int StartTimeHours { get; set; }

        /// <summary>
        /// Start time minutes.
        /// </summary>
        public int StartTimeMinutes { get; set; }

        /// <summary>
        /// End time hours.
        /// </summary>
        public int EndTimeHours { get; set; }

        /// <summary>
        /// End time minutes.
        /// </summary>
        public int EndTimeMinutes { get; set; }
    }
}
