/*
 * Reads total and free physical memory through a WMI query on Win32_OperatingSystem and yields one
 * MemoryInfo. When the query throws, it logs the error and yields nothing.
 */
using System.Management;
using Domain.ValueObjects;

namespace Infrastructure.Windows.Api;

public sealed class WindowsMemoryApi(ILogger<WindowsMemoryApi> logger)
    : IExternalApi<MemoryInfo?>
{
    private readonly ILogger<WindowsMemoryApi> _logger = logger;

    public async IAsyncEnumerable<MemoryInfo?> Fetch()
    {
        var memoryInfo = GetMemoryInfo();
        if (memoryInfo is not null)
            yield return memoryInfo;
        await Task.CompletedTask;
    }

    private MemoryInfo? GetMemoryInfo()
    {
        var queryObj = new ManagementObject();
        try
        {
            using var win32Query = new ManagementObjectSearcher(
                new ObjectQuery(
                    "SELECT * FROM Win32_OperatingSystem"
                )
            );
            // If several rows come back, only the last one is used.
            foreach (
                ManagementObject item in win32Query.Get().OfType<ManagementObject>()
            )
            {
                queryObj = item;
            }
            // Both WMI properties are in kilobytes; Convert.ToInt64 turns their boxed values into
            // longs.
            return new MemoryInfo(
                Convert.ToInt64(queryObj["TotalVisibleMemorySize"]),
                Convert.ToInt64(queryObj["FreePhysicalMemory"])
            );
        }
        catch (Exception e)
        {
            _logger.LogError(
                "Retrieving memory info failed: {Type}",
                e.Message
            );
        }
        return null;
    }
}
