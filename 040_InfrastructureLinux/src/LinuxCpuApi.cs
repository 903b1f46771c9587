/*
 * Turns successive reads of the aggregate cpu line of /proc/stat into a usage percentage. Each
 * call diffs the parsed work and total tick counts against those kept from the last call, then
 * stores the new ones; the first call diffs against zero and so gives the average since boot.
 */
using System.Net.NetworkInformation;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

/// <inheritdoc />
public sealed class LinuxCpuApi : IExternalApi<CpuInfo>
{
    private long _lastWork;

    private long _lastTotal;

    /// <inheritdoc />
    public async IAsyncEnumerable<CpuInfo> Fetch()
    {
        if (await GetCpuInfo() is { } data)
            yield return data;
    }

    private async Task<CpuInfo?> GetCpuInfo()
    {
        if (ParseProcStat(await File.ReadAllLinesAsync("/proc/stat")) is not (var newWork, var newTotal)) return null;

        var work = newWork - _lastWork;
        var total = newTotal - _lastTotal;
        // Two reads with no tick between them give total zero, which would make the division produce NaN.
        if (total == 0) return null;
        // For example, 30 work ticks out of 120 total give 25; the cast truncates toward zero.
        var usage = (int)((double)work / total * 100);

        _lastWork = newWork;
        _lastTotal = newTotal;

        return new(usage);
    }

    private static (long, long)? ParseProcStat(IEnumerable<string> output)
    {
        var fields = output.First().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (fields[0] != "cpu")
            return null;

        var idle = long.Parse(fields[4]); // fields[4] = idle
        var total = fields.Skip(1).Select(long.Parse).Sum();
        var work = total - idle;

        return (work, total);
    }
}
