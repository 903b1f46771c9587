/*
 * Carries per-package deployment settings inside ProfileAssignmentOptions: an optional
 * InstallationSchedule plus three flags. The constructor turns UninstallUponRevocation on, while
 * PersistPackages and ForceReinstallation keep the bool default of false.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents advanced options for assigning a package for a profile
    /// </summary>
    public class PackageAssignmentOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssignmentOptions"/> class.
        /// </summary>
        public PackageAssignmentOptions()
        {
            // This is set before deserialization, so a request that omits the flag gets true; only
            // an explicit false turns it off.
            UninstallUponRevocation = true;
        }

        /// <summary>
        /// Represents the scheduling for deploying profile
        /// </summary>
        public InstallationSchedule InstallationSchedule { get; set; }

        /// <summary>
        /// Determines if the package is remined on the device after installation
        /// </summary>
        public bool PersistPackages { get; set; }

        /// <summary>
        /// Determines if the package is uninstalled from the device after profile is revoked
        /// </summary>
        public bool UninstallUponRevocation { get; set; }

        /// <summary>
        /// Determines if the package should be reinstalled
        /// </summary>
        public bool ForceReinstallation { get; set; }
    }
}
