namespace Dratavo.DorriRo.Framework.Core
{
    using System;

    /// <summary>
    /// Provides the current date/time from the system clock.
    /// </summary>
    public class DateTimeProvider : IDateTimeProvider
    {
        /// <summary>
        /// Gets the UTC time.
        /// </summary>
        public DateTime UtcNow => DateTime.UtcNow;

        /// <summary>
        /// Gets the local time.
        /// </summary>
        public DateTime Now => DateTime.Now;
    }
}
