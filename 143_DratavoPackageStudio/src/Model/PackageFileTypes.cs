/*
 * Lists the kinds of file a package can hold. Every member has an explicit value from 0 to 23, so
 * the stored integer does not depend on member order.
 */
namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    /// Package file type
    /// </summary>
    public enum PackageFileTypes
    {
        Other = 0,
        Package = 1,
        Cab = 2,
        Cmd = 3,
        Reg = 4,
        Exe = 5,
        Itcss = 6,
        Exm = 7,
        Upg = 8,
        Xml = 9,
        PreInstallScript = 10,
        MainScript = 11,
        PostInstallScript = 12,
        PreUninstallScript = 13,
        UninstallScript = 14,
        PostUninstallScript = 15,
        Lnk = 16,
        Apk = 17,
        /// <summary>
        /// Apk and ANDROID_APKFILE have different values, so any comparison by file type treats
        /// them as two distinct kinds.
        /// </summary>
        ANDROID_APKFILE = 18,
        WINDOWS_SOTIAGENTEXE = 19,
        NATIVE_PREINSTALLSCRIPT = 20,
        NATIVE_POSTINSTALLSCRIPT = 21,
        NATIVE_PREUNINSTALLSCRIPT = 22,
        LINUX_DEBFILE = 23
    }
}
