/*
 * Rewrites NT device paths into drive-letter paths. Each drive's device name comes from Windows
 * through QueryDosDevice, and the first drive whose name prefixes the path supplies its letter.
 */
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Infrastructure.Windows.Helpers;

public static class DevicePathMapper
{
    #region DLL imports

    [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
    static extern void QueryDosDevice([In] string lpDeviceName, [Out] StringBuilder lpTargetPath, [In] Int32 ucchMax);

    #endregion

    private static string GetDevicePath(this DriveInfo driveInfo)
    {
        var path = new StringBuilder(256);
        QueryDosDevice(DriveChar(driveInfo), path, path.Capacity);
        return path.ToString();
    }

    /// <summary>
    /// A drive Name such as "C:\" yields "C:", the form QueryDosDevice takes.
    /// </summary>
    private static string DriveChar(this DriveInfo driveInfo) => driveInfo.Name.Substring(0, 2);

    /// <summary>
    /// An empty device name never matches, and the prefix must end at the path's end or a
    /// backslash, so a drive at \Device\HarddiskVolume1 does not claim \Device\HarddiskVolume10\x.
    /// </summary>
    private static bool MatchesDevicePath(string devicePath, string drivePath) =>
        drivePath.Length > 0
        && devicePath.StartsWith(drivePath, StringComparison.InvariantCultureIgnoreCase)
        && (devicePath.Length == drivePath.Length || devicePath[drivePath.Length] == '\\');

    public static string FromDevicePath(string devicePath)
    {
        var driveInfo = Array.Find(DriveInfo.GetDrives(), x => MatchesDevicePath(devicePath, GetDevicePath(x)));
        // Paths that no drive matches are returned unchanged.
        return driveInfo == null
            ? devicePath
            : devicePath.Replace(GetDevicePath(driveInfo), DriveChar(driveInfo), StringComparison.InvariantCultureIgnoreCase);
    }
}
