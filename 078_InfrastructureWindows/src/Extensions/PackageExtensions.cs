/*
 * Reads app package metadata as strings. Display name and description become null when reading
 * them throws COMException, and an empty display name also becomes null. The version is formatted
 * as its four numeric parts.
 */
using System.Runtime.InteropServices;

namespace Infrastructure.Windows.Extensions
{
    public static class PackageExtensions
    {
        public static string ?GetDisplayName(this global::Windows.ApplicationModel.Package package)
        {
            try
            {
                return package.DisplayName != string.Empty ? package.DisplayName : null;
            }
            catch (COMException)
            {
                return null;
            }
        }
        public static string ?Description(this global::Windows.ApplicationModel.Package package)
        {
            try
            {
                return package.Description;
            }
            catch (COMException)
            {
                return null;
            }
        }
        public static string GetVersion(this global::Windows.ApplicationModel.Package package)
        {
            var version = package.Id.Version;
            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
    }
}
