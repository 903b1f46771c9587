/*
 * Supplies Linux smart battery information as an async stream that ends without yielding any item.
 */
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

public sealed class LinuxSmartBatteryApi : IExternalApi<SmartBatteryInfo>
{
    public async IAsyncEnumerable<SmartBatteryInfo> Fetch()
    {
        await Task.CompletedTask;
        yield break;
    }
}
