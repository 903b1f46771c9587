using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.PackageStudio.Model;

namespace Dratavo.PackageStudio.Abstractions;

/// <summary>
///     Provides extensions for <see cref="IPackageBuilder" />.
/// </summary>
public static class PackageBuilderExtensions
{
    /// <summary>
    /// Configures the package builder with a progress callback.
    /// </summary>
    /// <param name="packageBuilder">The package builder.</param>
    /// <param name="progressCallback">The progress callback.</param>
    /// <returns>The package builder with the progress callback configured.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="packageBuilder"/> or <paramref name="progressCallback"/> is null.</exception>
    public static IPackageBuilder WithProgressCallback(this IPackageBuilder packageBuilder, Action<PackageCreationProgress> progressCallback)
    {
        // Checked eagerly, because the adapter lambda below would otherwise fail only when
        // progress is first reported.
        if (packageBuilder == null)
        {
            throw new ArgumentNullException(nameof(packageBuilder));
        }

        if (progressCallback == null)
        {
            throw new ArgumentNullException(nameof(progressCallback));
        }

        // Adapts the synchronous callback to the async overload; the callback runs inline and a
        // completed task is returned.
        return packageBuilder.WithProgressCallback(p =>
        {
            progressCallback(p);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Builds the package file output using the provided <see cref="Model.PackageProject"/>.
    /// </summary>
    /// <param name="packageBuilder">The package builder instance.</param>
    /// <param name="packageProject">The package project.</param>
    /// <param name="packageFilePath">The package file path.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="packageBuilder" /> or <paramref name="packageProject"/> is null.</exception>
    /// <exception cref="ArgumentException">Thrown when <paramref name="packageFilePath"/> is null, empty, or consists only of white-space characters.</exception>
    public static async Task BuildPackageFileOutput(
        this IPackageBuilder packageBuilder,
        PackageProject packageProject,
        string packageFilePath)
    {
        if (packageBuilder == null)
        {
            throw new ArgumentNullException(nameof(packageBuilder));
        }

        if (packageProject == null)
        {
            throw new ArgumentNullException(nameof(packageProject));
        }

        // The exception message is the parameter name and no paramName is set.
        if (string.IsNullOrWhiteSpace(packageFilePath))
        {
            throw new ArgumentException(nameof(packageFilePath));
        }

        // The builder decides when the output is needed and gets a callback that opens the file
        // and writes to it.
        await packageBuilder.BuildPackage(
            packageProject,
            action =>
            {
                // Create truncates an existing file, so no old trailing bytes remain.
                // The stream is disposed as soon as the action returns, so the action must
                // finish writing synchronously.
                using var fileStream = File.Create(packageFilePath);
                action(fileStream);
            });
    }
}
