using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represent the information for a package in console
    /// </summary>
    public class PackageInfo
    {
        /// <summary>
        /// Represent the unique reference identifier
        /// </summary>
        [Required]
        public string ReferenceId { get; set; }

        /// <summary>
        /// Represent the version number of the package
        /// </summary>
        [Required]
        public string Version { get; set; }

        /// <summary>
        /// Represent the dependency that package has
        /// </summary>
        public PackageDependency[] PackageDependencies { get; set; }

        /// <summary>
        /// Represent the name of the package
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Represent the size of the package in KB
        /// </summary>
        public int? Size { get; set; }
    }
}
