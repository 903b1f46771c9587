/*
 * Writes one key/value pair into a Windows INI file through the Win32 profile API, rejecting blank
 * arguments first.
 */
using System.Runtime.InteropServices;

namespace Dratavo.DorriRo.VideoAgent.Configuration
{
    public static class IniUtils
    {
        /// <summary>
        /// Unicode marshaling binds to the wide-character form of the export.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int WritePrivateProfileString(string section, string key, string value, string filePath);

        public static long WritePrivateProfileStringWrapper(string section, string key, string value, string filePath)
        {
            // Each check throws before the native call, so nothing is written when any argument is
            // null, empty or whitespace.
            ArgumentException.ThrowIfNullOrWhiteSpace(section);
            ArgumentException.ThrowIfNullOrWhiteSpace(key);
            ArgumentException.ThrowIfNullOrWhiteSpace(value);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

            // Nonzero means success and zero means failure; the int is widened to long unchanged.
            return WritePrivateProfileString(section, key, value, filePath);
        }
    }
}
