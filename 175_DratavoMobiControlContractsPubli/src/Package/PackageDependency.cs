using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represent a single package dependency
    /// </summary>
    public class PackageDependency
    {
        /// <summary>
        /// Represent the unique identifier for the package
        /// </summary>
        [Required]
        public string ReferenceId { get; set; }

        /// <summary>
        /// Represent the version of the package that is a dependency
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Represents the name of the package in friendly format
        /// </summary>
        public string Name { get; set; }
    }
}
