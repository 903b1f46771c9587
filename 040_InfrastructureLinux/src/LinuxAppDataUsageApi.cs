/*
 * Provides app data usage through an asynchronous stream that completes immediately without
 * yielding any records.
 */
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

public sealed class LinuxAppDataUsageApi : IExternalApi<AppDataUsageInfo>
{
    public async IAsyncEnumerable<AppDataUsageInfo> Fetch()
    {
        await Task.CompletedTask;
        yield break;
    }
}
