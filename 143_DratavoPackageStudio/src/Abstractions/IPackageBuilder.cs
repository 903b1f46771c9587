using Dratavo.PackageStudio.Model;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Diagnostics;
using Microsoft.Extensions.FileProviders;

namespace Dratavo.PackageStudio.Abstractions
{
    /// <summary>
    /// Represents the factory interface for producing instances of <see cref="IPackageBuilder"/>.
    /// Use this instead of new instance of <see cref="PackageBuilder"/> to promote loose coupling and inversion of control principles
    /// </summary>
    public delegate IPackageBuilder PackageBuilderFactory();

    /// <summary>
    /// Represents the a builder instance which is capable of producing Package Studio packages.
    /// Instances of this interface are meant to be chained. Please see the examples below
    /// </summary>
    /// <example>
    /// Example 1: Create and consume a package via IPackageBuilder instance
    /// <code>
    /// _packageBuilder.WithCorrelationToken(correlationToken)
    ///     .WithLogger(logger)
    ///     .BuildPackage(project, stream =>
    ///     {
    ///         using var something = new SomethingService();
    ///         something.UploadPackage(stream, project.ProjectFilename);
    ///     });
    /// </code>
    /// </example>
    /// <example>
    /// Example 2: Create a package as stream and upload it over to somewhere else 
    /// <code>
    /// using var ms = new MemoryStream(); 
    /// await _packageBuilder.WithCorrelationToken(correlationToken)
    ///     .WithCancellationToken(context.CancellationToken)
    ///     .BuildPackageAsync(project, ms);
    /// var content = new StreamContent(ms);
    /// return _httpClient.PostAsync(new Uri(_otaposUri, "api/packages"), content);
    /// </code>
    /// </example>
    public interface IPackageBuilder
    {
        /// <summary>
        /// Sets an correlation token which will be shared on callbacks as well as on log annotations.
        /// This is for caller to associate a package creation event with a specific domain entity. 
        /// A random GUID is automatically generated for this token if not explicitly set
        /// </summary>
        /// <param name="correlationToken"></param>
        /// <returns></returns>
        IPackageBuilder WithCorrelationToken(object correlationToken);

        /// <summary>
        /// Sets a cancellation token to allow caller to cancel long running process of package creation
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        IPackageBuilder WithCancellationToken(CancellationToken cancellationToken);

        /// <summary>
        /// Sets a file provider where package's content files can be read from.
        /// This instance looks up files declared in <see cref="PackageProject.PackageFiles"/> collection and 
        /// asks the file provider for their actual content stream
        /// </summary>
        /// <param name="fileProvider"></param>
        /// <returns></returns>
        IPackageBuilder WithSourceFileProvider(IFileProvider fileProvider);

        /// <summary>
        /// Sets a "progress" instance which is notified during the package creation process with values from 0-100 indicating total progress in percent
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        IPackageBuilder WithProgress(IProgress<int> progress);

        /// <summary>
        /// Sets a callback delegate which is notified during the package creation process with values from 0-100 indicating total progress in percent
        /// </summary>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        IPackageBuilder WithProgressCallback(Func<PackageCreationProgress, Task> progressCallback);

        /// <summary>
        /// Sets a <see cref="IProgramTrace"/> instance for debugging purposes
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        IPackageBuilder WithLogger(IProgramTrace logger);

        /// <summary>
        /// Sets a callback delegate which is notified if package creation gets cancelled either by the user or an error occurrs in the middle of the process
        /// </summary>
        /// <param name="cancellationCallback"></param>
        /// <returns></returns>
        IPackageBuilder WithCancellationCallback(Func<PackageCreationCancellation, Task> cancellationCallback);

        /// <summary>
        /// Creates a package synchronously and allows a callback to handle the generated stream 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="packageOutput"></param>
        /// <returns></returns>
        Task BuildPackage(PackageProject project, Action<Action<Stream>> packageOutput);

        /// <summary>
        /// Creates a package through a stream asynchronously 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="packageOutput"></param>
        /// <returns></returns>
        Task BuildPackageAsync(PackageProject project, Stream packageOutput);
    }
}
