/*
 * Builds a DeviceInfo for a Linux host: the device id comes from a configuration query sent
 * through MediatR, and the model and vendor are read from DMI files under /sys. Carrier, storage
 * and battery fields are fixed empty or zero values.
 */
using Application.Abstractions;
using static Application.Core.Comm.Aggregates.DeviceConnectPayload;
using Application.Core.MobiControl;
using MediatR;

namespace Infrastructure.Linux.Api;

/// <summary>
/// Default implementation for system details API
/// </summary>
internal sealed class LinuxSystemDetailsApi(ISender sender) : ISystemDetailsApi
{
    /// <summary>
    /// Get system information specific to the device
    /// </summary>
    public async Task<DeviceInfo> GetSystemDetails()
    {
        var config = await sender.Send(new GetMobiControlConfigQuery());
        return new DeviceInfo
        {
            DeviceId = config.DeviceId,
            Model = await SafeReadLine("/sys/class/dmi/id/product_name"),
            Manufacturer = await SafeReadLine("/sys/class/dmi/id/sys_vendor"),
            Carrier = "",
            InternalStorage = 0,
            SystemStorage = 0,
            OsVersion = Environment.OSVersion.Version.ToString(),
            BatterySize = 0,
                
        };
    }

    /// <summary>
    /// Returns the file's first line, or an empty string if the file is missing or empty; the break
    /// after the first line ends enumeration so the rest of the file is never read.
    /// </summary>
    private static async Task<string> SafeReadLine(string filename)
    {
        if (!File.Exists(filename))
            return "";

       string line = "";
       await foreach (var l in File.ReadLinesAsync(filename))
       {
           line = l;
           break;
       }

       return line;
    }
}
