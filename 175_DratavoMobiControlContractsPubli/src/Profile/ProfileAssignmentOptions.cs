/*
 * Groups the advanced settings sent with a profile assignment: silent install, the auto-assign,
 * disable and revoke dates, retry, network and battery limits, and nested
 * PackageAssignmentOptions. The constructor sets two defaults so that a request body that leaves
 * them out still has values. Every other member starts at its type default (false or null), and
 * PackageAssignmentOptions stays null unless it is sent.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents advanced assignment options for a profile
    /// </summary>
    public class ProfileAssignmentOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileAssignmentOptions"/> class.
        /// </summary>
        public ProfileAssignmentOptions()
        {
            // A request that omits NetworkRestriction keeps AnyNetwork instead of the enum's
            // default value.
            NetworkRestriction = NetworkRestriction.AnyNetwork;
            // This stamps the moment of construction in UTC, so an omitted AutoAssignDate holds
            // the time the object was built; an explicit null in the payload replaces it.
            AutoAssignDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Determines if the installation is silent or prompt
        /// </summary>
        public bool IsInstalledSilently { get; set; }

        /// <summary>
        /// Represents the auto assignment date
        /// </summary>
        public DateTime? AutoAssignDate { get; set; }

        /// <summary>
        /// Represents the revoke and uninstall date
        /// </summary>
        public DateTime? DisableDate { get; set; }

        /// <summary>
        /// Represents the revoke date for this profile
        /// </summary>
        public DateTime? RevokeDate { get; set; }

        /// <summary>
        /// Represents the automatic install date for end-users through self service portal
        /// </summary>
        public bool IsInstalledOnNextUpdate { get; set; }

        /// <summary>
        /// Determines if the device should re-attempt if first time install failed
        /// </summary>
        public bool ReattemptIfFailed { get; set; }

        /// <summary>
        /// Represents any network restrictions when deploying the device
        /// </summary>
        public NetworkRestriction NetworkRestriction { get; set; }

        /// <summary>
        /// Represents configuration options for the package(s) of this profile
        /// </summary>
        public PackageAssignmentOptions PackageAssignmentOptions { get; set; }

        /// <summary>
        /// Represents the minimum battery level of the device to be able to execute assignment
        /// </summary>
        public int? BatteryStatusRestriction { get; set; }
    }
}
