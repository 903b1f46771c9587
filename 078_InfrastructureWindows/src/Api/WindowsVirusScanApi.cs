/*
 * Reads the last antivirus scan time from the Windows Defender Scan registry key's LastScanRun
 * value and yields it as a single VirusScanInfo in Unix milliseconds. A missing key, a value that
 * is not a byte array, or any exception yields LastScanData 0, and exceptions are logged.
 */
using Application.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Windows.Helpers;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Windows.Api;

public sealed class WindowsVirusScanApi : IExternalApi<VirusScanInfo>
{
    private readonly ILogger<WindowsInstalledAppApi> _logger;
    private readonly RegistryHelper _registry;

    public WindowsVirusScanApi(ILogger<WindowsInstalledAppApi> logger, RegistryHelper registryHelper)
    {
        _logger = logger;
        _registry = registryHelper;
    }

    public async IAsyncEnumerable<VirusScanInfo> Fetch()
    {
        yield return await GetLastScanData();
    }

    private Task<VirusScanInfo> GetLastScanData()
    {
        var info = new VirusScanInfo
        {
            LastScanData = 0        // No data found/accessible
        };

        try
        {
            using var key = _registry.GetSubKey("SOFTWARE\\Microsoft\\Windows Defender\\Scan");
            var value = key?.GetValue("LastScanRun");

            // A missing key makes value null, so this check also covers that case.
            if (value is not byte[] bytes)
            {
                return Task.FromResult(info);
            }

            // The first eight bytes are read as a FILETIME count of 100-nanosecond ticks; fewer
            // than eight bytes throws, which the catch below turns into 0.
            var fileTime = BitConverter.ToInt64(bytes, 0);
            var dateTime = DateTime.FromFileTimeUtc(fileTime);
            // The DateTime is UTC-kind, so the offset is zero and the result is plain milliseconds
            // since the Unix epoch.
            var timestamp = new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();

            return Task.FromResult(new VirusScanInfo
            {
                LastScanData = timestamp
            });
        }
        catch (Exception ex)
        {
            _logger.LogError("Unable to get last scan date: {Message}", ex.Message);
        }

        return Task.FromResult(info);
    }
}
