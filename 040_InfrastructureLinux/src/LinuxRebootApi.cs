/*
 * Supplies Linux reboot information as an async stream that ends without yielding any item.
 */
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

public sealed class LinuxRebootApi : IExternalApi<RebootInfo>
{
    public async IAsyncEnumerable<RebootInfo> Fetch()
    {
        await Task.CompletedTask;
        yield break;
    }
}
