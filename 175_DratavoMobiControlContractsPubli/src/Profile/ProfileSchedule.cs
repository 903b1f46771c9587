using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represent the schedule of a profile
    /// </summary>
    public class ProfileSchedule
    {
        /// <summary>
        /// Determines if profile has scheduled events
        /// </summary>
        public bool HasScheduledEvents { get; set; }

        /// <summary>
        /// Represents the date that the profile is auto deployed
        /// </summary>
        public DateTime? AutoAssignDate { get; set; }

        /// <summary>
        /// Represents the remove date of profile from assigned devices
        /// </summary>
        public DateTime? DisableDate { get; set; }

        /// <summary>
        /// Represents the revoke date of removing all the changes that profile deployed
        /// </summary>
        public DateTime? RevokeDate { get; set; }

        /// <summary>
        /// Represents the installation date of a profile on assigned devices
        /// </summary>
        public DateTime? InstallationDate { get; set; }
    }
}
