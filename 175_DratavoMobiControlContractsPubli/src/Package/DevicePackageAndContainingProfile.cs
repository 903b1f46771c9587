namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represent information about a package and profile that it belongs to
    /// </summary>
    public class DevicePackageAndContainingProfile
    {
        /// <summary>
        /// Represent the name of the package
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Represent the oldest version of the package that this device should have
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Represent the size of the package in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Represent the installation order within the profile.
        /// </summary>
        public int InstallationOrder { get; set; }

        /// <summary>
        /// Represent the status of the package on device
        /// </summary>
        public DevicePackageStatus? Status { get; set; }

        /// <summary>
        /// Represent the reference Id of the package
        /// </summary>
        public string ReferenceId { get; set; }

        /// <summary>
        /// Represent the profile name in which the package belongs to
        /// </summary>
        public string ContainingProfileName { get; set; }
    }
}
