using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.FileProviders;
using Dratavo.PackageStudio.Model;

namespace Dratavo.PackageStudio.Abstractions;

/// <summary>
///     PackageStudio service Extensions.
/// </summary>
public static class PackageStudioServiceExtensions
{
    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="project">The project.</param>
    /// <param name="outStream">The output stream.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <param name="cancellationToken">A cancellation token used to cancel the operation.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(
        this IPackageStudioService service,
        PackageProject project,
        Stream outStream,
        IProgress<int>? progress,
        CancellationToken cancellationToken)
    {
        if (service != null)
        {
            // A NullFileProvider resolves no files, so every file in the project has to be found
            // some other way.
            return service.PackAsync(project, outStream, new NullFileProvider(), progress, cancellationToken);
        }

        throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="project">The project.</param>
    /// <param name="outStream">The output stream.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(this IPackageStudioService service, PackageProject project, Stream outStream,
        IProgress<int>? progress)
    {
        if (service != null)
        {
            // Each overload checks service itself before delegating, so the ArgumentNullException
            // names the same parameter.
            return PackAsync(service, project, outStream, progress, CancellationToken.None);
        }

        throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="project">The project.</param>
    /// <param name="outStream">The output stream.</param>
    /// <param name="fileProvider">An <see cref="IFileProvider" /> which will be used to resolve all files in the project.</param>
    /// <param name="cancellationToken">A cancellation token used to cancel the operation.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(this IPackageStudioService service, PackageProject project, Stream outStream,
        IFileProvider fileProvider, CancellationToken cancellationToken)
    {
        if (service != null)
        {
            return service.PackAsync(project, outStream, fileProvider, null, cancellationToken);
        }

        throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="project">The project.</param>
    /// <param name="outStream">The output stream.</param>
    /// <param name="fileProvider">An <see cref="IFileProvider" /> which will be used to resolve all files in the project.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(this IPackageStudioService service, PackageProject project, Stream outStream,
        IFileProvider fileProvider)
    {
        if (service != null)
        {
            return PackAsync(service, project, outStream, fileProvider, CancellationToken.None);
        }

        throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="project">The project.</param>
    /// <param name="outStream">The output stream.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(this IPackageStudioService service, PackageProject project, Stream outStream)
    {
        if (service != null)
        {
            // Null is passed for the file provider here, unlike the overload above that supplies a
            // NullFileProvider.
            return service.PackAsync(project, outStream, null, null, CancellationToken.None);
        }

        throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="package">The <see cref="Package" /> instance.</param>
    /// <param name="outStream">The output file stream.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <param name="cancellationToken">A cancellation token used to cancel the operation.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static async Task PackAsync(this IPackageStudioService service, Package package, Stream outStream,
        IProgress<int> progress, CancellationToken cancellationToken)
    {
        if (service == null)
        {
            throw new ArgumentNullException(nameof(service));
        }

        // The package itself becomes the only file source, so files are resolved from the package.
        // A null package throws NullReferenceException when ToProject is called.
        await service.PackAsync(package.ToProject(), outStream, PackageFileProvider.CreateSingle(package), progress,
            cancellationToken);
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="package">The <see cref="Package" /> instance.</param>
    /// <param name="outStream">The output file stream.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(this IPackageStudioService service, Package package, Stream outStream,
        IProgress<int>? progress)
    {
        // The service is checked in the overload this delegates to.
        return PackAsync(service, package, outStream, progress, CancellationToken.None);
    }

    /// <summary>
    ///     Packages a project and outputs the result to a stream.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="package">The <see cref="Package" /> instance.</param>
    /// <param name="outStream">The output file stream.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="service" /> is <see langword="null" />.</exception>
    public static Task PackAsync(this IPackageStudioService service, Package package, Stream outStream)
    {
        return PackAsync(service, package, outStream, null);
    }
}
