using Microsoft.Win32;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

/// <summary>
/// Values under HKLM\SOFTWARE\DRATAVO\&lt;subKey&gt; (default ValraNix), read from the 64-bit view on a
/// 64-bit OS.
/// </summary>
public class RegistryHelper
{
    private const string BaseKey = @"SOFTWARE\DRATAVO\";
    private const string DefaultSubKey = "ValraNix";

    public static RegistryHelper Instance { get; } = new RegistryHelper();

    public string LoadRegistryString(string name, string subKey = DefaultSubKey)
    {
        using var key = OpenKey(subKey, false);
        return key?.GetValue(name) as string;
    }

    public void SaveRegistryString(string value, string name, string subKey = DefaultSubKey)
    {
        using var key = OpenKey(subKey, true);
        key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
    }

    public bool LoadRegistryBooleanValue(string name, string subKey = DefaultSubKey)
    {
        var value = LoadRegistryString(name, subKey);
        return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }

    public void SaveRegistryBooleanValue(bool value, string name, string subKey = DefaultSubKey)
    {
        SaveRegistryString(value ? "1" : "0", name, subKey);
    }

    public bool TryReadStringFromRegistry(string name, out string value, string subKey = DefaultSubKey)
    {
        value = LoadRegistryString(name, subKey);
        return value != null;
    }

    /// <summary>False when the value is missing or not a port number (1 to 65535).</summary>
    public bool TryReadPortFromRegistry(string name, out int port, string subKey = DefaultSubKey)
    {
        port = 0;
        return TryReadStringFromRegistry(name, out var value, subKey) && int.TryParse(value, out port) && port is > 0 and <= 65535;
    }

    private static RegistryKey OpenKey(string subKey, bool writable)
    {
        var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
        var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        return writable ? root.CreateSubKey(BaseKey + subKey, true) : root.OpenSubKey(BaseKey + subKey);
    }
}
