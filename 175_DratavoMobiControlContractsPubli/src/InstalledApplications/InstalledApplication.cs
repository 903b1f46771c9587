using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications
{
    /// <summary>
    /// Represents an application currently installed on the device
    /// </summary>
    public class InstalledApplication
    {
        /// <summary>
        /// Gets Or Sets the device id on which the application is installed
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets Or Sets the application Id
        /// </summary>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets Or Sets the name of the application
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets Or Sets the version of the application
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets Or Sets the short version of the application
        /// </summary>
        public string ShortVersion { get; set; }

        /// <summary>
        /// Gets Or Sets the total size of installation in bytes
        /// </summary>
        public long? SizeInBytes { get; set; }

        /// <summary>
        /// Gets Or Sets the total size of application data in bytes
        /// </summary>
        public long? DataSizeInBytes { get; set; }

        /// <summary>
        /// Gets Or Sets the status of the application
        /// </summary>
        public InstalledApplicationStatus Status { get; set; }

        /// <summary>
        /// Gets Or Sets the VPP license token for the installed application
        /// </summary>
        public VppToken LicenseInfo { get; set; }

        /// <summary>
        /// Gets Or Sets whether user can change management state of application
        /// </summary>
        public bool CanChangeManagementState { get; set; }

        /// <summary>
        /// Gets Or Sets the date when application is being installed
        /// </summary>
        public DateTime? InstalledOn { get; set; }

        /// <summary>
        /// Gets Or Sets the build version of application
        /// </summary>
        public string Build { get; set; }
    }
}
