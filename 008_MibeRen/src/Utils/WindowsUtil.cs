/*
 * Reads the system manufacturer and family from the BIOS key in the 64-bit registry view of
 * HKEY_LOCAL_MACHINE into a SystemData. A missing key or a missing value leaves that field empty.
 */
using MibeRen.Models;
using Microsoft.Win32;

namespace MibeRen.Utils;

public class WindowsUtil
{
    private const string BiosRegistryPath = @"HARDWARE\DESCRIPTION\System\BIOS";

    public static SystemData GetSystemDetails() {
        using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(BiosRegistryPath))
        {
            SystemData data = new SystemData();
            data.Manufacturer = (string)(key?.GetValue("SystemManufacturer") ?? "");
            data.Model = (string)(key?.GetValue("SystemFamily") ?? "");
            Serilog.Log.Logger.Debug($"System details fetched");
            return data;
        }
    }
}
