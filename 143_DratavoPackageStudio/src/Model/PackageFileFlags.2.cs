/*
 * Declares per-file package options as a flags enum. Each option is its own bit, so a single int
 * can carry any mix of copy, uninstall, execute and script settings.
 */
using System;

namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    /// Flags specifying package file options
    /// </summary>
    [Flags]
    #pragma warning disable CA1714
    #pragma warning disable CS1591 // Being a flags enum, it is pretty self-explanatory
    public enum PackageFileFlags
    {
        /// <summary>
        /// Each member from 1 &lt;&lt; 0 through 1 &lt;&lt; 11 is a distinct single bit, so values
        /// combine with bitwise OR. None is zero, so HasFlag(None) is always true.
        /// </summary>
        None                = 0,
        ForceCopy           = 1 << 0,
        CopyIfNotExists     = 1 << 1,
        DoNotUninstall      = 1 << 2,
        AutoExecute         = 1 << 3,
        WaitForTermination  = 1 << 4,
        CopyIfOlder         = 1 << 5,
        ExternalStorage     = 1 << 6,
        AllowUserUninstall  = 1 << 7,
        ScriptFile          = 1 << 8,
        CaptureScriptOutput = 1 << 9,
        ADD_FILE_TO_LOCATION = 1 << 10,
        ADD_TO_SCRIPTMANAGER = 1 << 11
    }
    #pragma warning restore CA1714
    #pragma warning restore CS1591
}
