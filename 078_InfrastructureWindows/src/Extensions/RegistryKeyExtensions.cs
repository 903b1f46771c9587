/*
 * Reads named values from a registry key as typed results, using defaults when a value is missing.
 */
using Microsoft.Win32;

namespace Infrastructure.Windows.Extensions
{
    public static class RegistryKeyExtensions
    {
        public static string ExePath(this RegistryKey key)
        {
            // Keeps the text before the first comma, e.g. "C:\app.exe,0" gives "C:\app.exe". A
            // missing value gives "", while a non-string value makes the cast throw.
            return ((string)key.GetValue("DisplayIcon"))?.Split(",").First() ?? "";
        }
        public static string? DisplayName(this RegistryKey key)
        {
            return Convert.ToString(key.GetValue("DisplayName"));
        }
        public static string InstallLocation(this RegistryKey key)
        {
            return ((string)key.GetValue("InstallLocation"))?.Trim('"') ?? "";
        }
        public static string Version(this RegistryKey key)
        {
            // Returns "0" when the value is absent.
            return (string)key.GetValue("DisplayVersion", "0");
        }
        public static long EstSize(this RegistryKey key)
        {
            // A missing value counts as 0; e.g. 2048 becomes 2097152.
            return Convert.ToInt64(key.GetValue("EstimatedSize", 0)) * 1024;
        }
    }
}
