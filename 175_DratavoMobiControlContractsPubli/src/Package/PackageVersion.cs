using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represent a single version of a package
    /// </summary>
    public class PackageVersion
    {
        /// <summary>
        /// Represent the version number
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Represent the Build version
        /// </summary>
        public string BuildVersion { get; set; }

        /// <summary>
        /// Represent the operating system version 
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// Represent the processor version
        /// </summary>
        public string Processor { get; set; }

        /// <summary>
        /// Represent the vendor
        /// </summary>
        public string Vendor { get; set; }

        /// <summary>
        /// Represent the comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Represent the size of the package in kilo bytes
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Represent the extra size of the package in kilo bytes for handling connection disruption without installation failure
        /// </summary>
        public int ExtraSize { get; set; }

        /// <summary>
        /// Determines if this package prompts the user for installation
        /// </summary>
        public bool InstallPrompt { get; set; }

        /// <summary>
        /// Represent the upload date
        /// </summary>
        public DateTime UploadDate { get; set; }

        /// <summary>
        /// Represent the user who uploaded the package
        /// </summary>
        public string UploadedBy { get; set; }
    }
}
