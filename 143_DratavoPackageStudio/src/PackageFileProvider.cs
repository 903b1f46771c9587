/*
 * Exposes the parts of a Package as a flat, read-only IFileProvider. The constructor snapshots the
 * parts into a DirectoryContents, wrapping each part as a FileInfo whose PhysicalPath is the root
 * followed by the part name. Change watching never signals. Disposing the provider disposes the
 * package, so the provider owns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Dratavo.PackageStudio.Model;

namespace Dratavo.PackageStudio
{
    /// <summary>
    /// Dynamic file provider for package.
    /// </summary>
    public sealed class PackageFileProvider : IDisposable, IFileProvider
    {
        private readonly Package package;
        /// <summary>
        /// Every directory query returns this same list whatever subpath is asked. GetFileInfo
        /// matches a subpath against an entry's full PhysicalPath, or against its Name after
        /// leading slashes are trimmed, both case-insensitively. SingleOrDefault throws if two
        /// entries match, and no match yields a NotFoundFileInfo.
        /// </summary>
        private readonly DirectoryContents files;

        /// <summary>Initializes a new file provider.</summary>
        /// <param name="package">Package that needs to be exposed through the file provider.</param>
        /// <param name="root">File path.</param>
        public PackageFileProvider(
            Package package,
            string root = null)
        {
            this.package = package ?? throw new ArgumentNullException(nameof(package));
            // Only a null root gets the package name and version default; an empty string is kept,
            // which is how CreateSingle makes each PhysicalPath equal the bare part name.
            this.files = new DirectoryContents(package, root ?? $"pcg://{this.package.Metadata.PackageName}/{this.package.Metadata.Version}/");
        }

        /// <inheritdoc />
        public void Dispose() =>

            this.package.Dispose();

        /// <inheritdoc />
        public IDirectoryContents GetDirectoryContents(string subpath) =>

            this.files;

        /// <inheritdoc />
        public IFileInfo GetFileInfo(string subpath) =>

            this.files.SingleOrDefault(x => x.Equals(subpath) || string.Equals(x.Name, subpath?.TrimStart('/'), StringComparison.OrdinalIgnoreCase)) ?? new NotFoundFileInfo(subpath);

        /// <inheritdoc />
        public IChangeToken Watch(string pattern) =>

            NullChangeToken.Singleton;

        /// <summary>Creates a single file provider.</summary>
        /// <returns>File provider.</returns>
        public static IFileProvider CreateSingle(Package package) =>

            new PackageFileProvider(package, string.Empty);

        private sealed class DirectoryContents : IDirectoryContents
        {
            private readonly IReadOnlyList<IFileInfo> _files;

            public DirectoryContents(Package package, string basePath)
            {
                List<IFileInfo> files = [];
                // Parts are enumerated once here, so parts added to the package later do not
                // appear.
                files.AddRange(package.Parts.Select(p => new FileInfo(p, basePath)));
                _files = new ReadOnlyList<IFileInfo>(files);
            }

            /// <summary>Gets a value that determines if a directory exists.</summary>
            /// <value>True for existing directory.</value>
            public bool Exists => true;

            /// <inheritdoc />
            public IEnumerator<IFileInfo> GetEnumerator() => this._files.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Comparing with a string checks PhysicalPath case-insensitively; the object Equals
        /// override used by GetFileInfo casts its argument to string, so a non-string never
        /// matches.
        /// </summary>
        private sealed class FileInfo(PackagePart part, string basePath) : IFileInfo, IEquatable<string>
        {
            /// <summary>
            /// Length and CreateReadStream delegate to this part, while Exists, IsDirectory and
            /// LastModified return fixed values.
            /// </summary>
            private readonly PackagePart _part = part;
            private readonly string _basePath = basePath;

            /// <inheritdoc />
            public bool Exists => true;

            /// <inheritdoc />
            public long Length => this._part.Length;

            /// <inheritdoc />
            public string PhysicalPath => this._basePath + this._part.Name;

            /// <inheritdoc />
            public string Name => this._part.Name;

            /// <inheritdoc />
            public DateTimeOffset LastModified => DateTimeOffset.MinValue;

            /// <inheritdoc />
            public bool IsDirectory => false;

            /// <inheritdoc />
            public Stream CreateReadStream() => this._part.GetReadStream();

            /// <inheritdoc />
            public bool Equals(string subpath) =>

                string.Equals(PhysicalPath, subpath, StringComparison.OrdinalIgnoreCase);

            /// <inheritdoc />
            public override bool Equals(object obj) => Equals(obj as string);

            /// <inheritdoc />
            public override int GetHashCode() => PhysicalPath.GetHashCode();
        }
    }
}
