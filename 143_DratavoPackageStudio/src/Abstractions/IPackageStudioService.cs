using Dratavo.PackageStudio.Model;
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.PackageStudio.Abstractions
{
    /// <summary>
    /// Represents the interface of a service instance handling Package Studio package build/extract.
    /// Although there's a chaining pattern available for this project's builder classes through <see cref="IPackageBuilder"/> interface,
    /// but the methods below are still useful in certain scenarios especially when lower allocation count matters
    /// </summary>
    public interface IPackageStudioService
    {
        /// <summary>
        /// Packs the content of the project in the specified stream using gcompress if the project settings indicate so.
        /// </summary>
        /// <param name="project">The project from which the package is built</param>
        /// <param name="outStream">The stream to write the package to</param>
        /// <param name="sourceFileProvider"></param>
        /// <param name="progress"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task PackAsync(PackageProject project, Stream outStream, IFileProvider sourceFileProvider, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Packs the content of the project in the specified stream using gcompress if the project settings indicate so.
        /// </summary>
        /// <param name="project">The project from which the package is built</param>
        /// <param name="outStream">The stream to write the package to</param>
        /// <param name="sourceFileProvider"></param>
        /// <param name="progress"></param>
        void Pack(PackageProject project, Stream outStream, IFileProvider sourceFileProvider, IProgress<int> progress);

        /// <summary>
        /// Unpacks the content of the stream and produces a package with only the major properties populated
        /// </summary>
        /// <param name="inputStream">An input stream containing the package</param>
        /// <returns>The task returning the package with populated major properties</returns>
        Package Extract(Stream inputStream);
    }
}
