using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represent the scheduling defined to restrict the deployment of a package
    /// </summary>
    public class TimeWindow
    { 

        /// <summary>
        /// Represents the day of week
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Represents start time
        /// </summary>
        public DateTime From { get; set; }

        /// <summary>
        /// Represents the end time
        /// </summary>
        public DateTime To { get; set; }
    }
}
