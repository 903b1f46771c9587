/*
 * Yields an empty sequence of installed apps; awaiting the completed task keeps the method an
 * async iterator.
 */
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

/// <inheritdoc />
public sealed class LinuxInstallerAppApi : IExternalApi<InstalledAppInfo>
{
    /// <inheritdoc />
    public async IAsyncEnumerable<InstalledAppInfo> Fetch()
    {
        await Task.CompletedTask;

        yield break;
    }
}
