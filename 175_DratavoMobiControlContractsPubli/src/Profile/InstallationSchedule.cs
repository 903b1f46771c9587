/*
 * Holds the date and weekly time windows for installing a package. The constructor stamps the
 * current local time as the default date, as IsUtc is false by default, and the three flags say
 * how DateTime and the TimeWindow entries are to be read and applied.
 */
using Dratavo.MobiControl.Contracts.PublicApi.Package;
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represent an installation schedule 
    /// </summary>
    public class InstallationSchedule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationSchedule"/> class.
        /// </summary>
        public InstallationSchedule()
        {
            // This runs before a deserializer sets the properties it finds, so a payload that
            // omits DateTime keeps this creation time, while an explicit null clears it.
            DateTime = System.DateTime.Now;
        }

        /// <summary>
        /// Represents the installation date
        /// </summary>
        public DateTime? DateTime { get; set; }

        /// <summary>
        /// Determines if the date is in utc
        /// </summary>
        public bool IsUtc { get; set; }

        /// <summary>
        /// Represents the time windows
        /// </summary>
        public TimeWindow[] TimeWindows { get; set; }

        /// <summary>
        /// Determines if the time windows is in UTC
        /// </summary>
        public bool IsTimeWindowUtc { get; set; }

        /// <summary>
        /// Determines if the time windows is enforced
        /// </summary>
        public bool IsTimeWindowEnforced { get; set; }
    }
}
