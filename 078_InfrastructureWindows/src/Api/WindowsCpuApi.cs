using System.Runtime.InteropServices;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Windows.Api;

/// <summary>
/// CPU use from Kernel32 GetSystemTimes: busy share of the processor time since the previous
/// fetch (since boot on the first one). A singleton, so the previous counters are kept.
/// </summary>
internal sealed class WindowsCpuApi : IExternalApi<CpuInfo>
{
    private long _lastIdle;
    private long _lastTotal;

    public async IAsyncEnumerable<CpuInfo> Fetch()
    {
        await Task.CompletedTask;
        // Kernel time includes idle time.
        if (!GetSystemTimes(out var idle, out var kernel, out var user))
            yield break;

        var total = kernel + user;
        var idleDelta = idle - _lastIdle;
        var totalDelta = total - _lastTotal;
        _lastIdle = idle;
        _lastTotal = total;
        if (totalDelta <= 0)
            yield break;

        yield return new CpuInfo((int)((totalDelta - idleDelta) * 100 / totalDelta));
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetSystemTimes(out long idleTime, out long kernelTime, out long userTime);
}
