using System;
using System.Collections.Generic;

namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    ///     Represents a project used to create a package.
    /// </summary>
    public sealed class PackageProject
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PackageProject" /> class with the specified package header parameters .
        /// </summary>
        /// <param name="flags"> The package header parameters.</param>
        public PackageProject(PackageTypeFlags flags)
            : this(new PackageHeader(flags))
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PackageProject" /> class.
        /// </summary>
        public PackageProject() : this( PackageTypeFlags.Compressed | PackageTypeFlags.Encoded)
        {
        }

        /// <summary>
        ///     Gets or sets the list of files to be included in the package.
        /// </summary>
        /// <value>A read-only collection of <see cref="PackageFileMetadata" /> objects representing the files in the package.</value>
        public IReadOnlyCollection<PackageFileMetadata> FileList { get; set; } = Array.Empty<PackageFileMetadata>();

        /// <summary>
        /// The header of the package.
        /// </summary>
        public PackageHeader? Header { get; internal set; }
        
        /// <summary>
        /// Gets or sets the metadata of the package.
        /// </summary>
        /// <value>
        /// The metadata of the package.
        /// </value>
        public PackageMetadata? PackageInfo { get; set; }

        /// <summary>
        /// Used by the public constructors; the header is settable only inside the library.
        /// </summary>
        internal PackageProject(PackageHeader header)
        {
           // FileList starts empty and PackageInfo null until the caller sets them.
           Header = header;
        }
    }
}
