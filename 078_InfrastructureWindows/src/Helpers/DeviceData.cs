/*
 * Reads the BIOS manufacturer and family names from the 64-bit view of the local machine registry
 * into a two-entry dictionary.
 */
using Microsoft.Win32;

namespace Infrastructure.Windows.Helpers;

internal static class DeviceData
{
    public static Dictionary<string, string> GetSystemDetails()
    {
        var biosKeyPath = @"HARDWARE\DESCRIPTION\System\BIOS";
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var biosKey = baseKey.OpenSubKey(biosKeyPath);

        // A missing key or value becomes an empty string, so both entries are always present.
        var systemManufacturer = (string)(biosKey?.GetValue("SystemManufacturer") ?? "");
        var systemFamily = (string)(biosKey?.GetValue("SystemFamily") ?? "");

        return new Dictionary<string, string>()
        {
            { "SystemManufacturer", systemManufacturer },
            { "SystemFamily", systemFamily }
        };
    }
}
