/*
 * Reports no virus scan data on Linux: Fetch completes without yielding any items.
 */
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

public sealed class LinuxVirusScanApi : IExternalApi<VirusScanInfo> {
    public async IAsyncEnumerable<VirusScanInfo> Fetch() {
        await Task.CompletedTask;
        yield break;
    }
}
