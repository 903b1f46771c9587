/*
 * String constants for device family names, visible only inside this assembly: three Windows
 * families and two Android families.
 */
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils
{
    internal static class PlatformUtility
    {
        internal const string WindowsDesktopFamily = "WindowsDesktop";
        internal const string WindowsModernDesktopFamily = "WindowsModernDesktop";
        internal const string WindowsPhoneFamily = "WindowsPhone";

        internal const string AndroidFamily = "Android";

        internal const string AndroidPlusFamily = "AndroidPlus";
    }
}
