/*
 * Lists target platforms as a ushort-backed enum with each value fixed explicitly. A Description
 * attribute gives display text for each member that carries one.
 */
using System.ComponentModel;

namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    /// Platform types supported by the composer.
    /// </summary>
    public enum PackagePlatformType : ushort
    {
        [Description("Unknown")]
        Unknown                 = 0,
        [Description("All")]
        All                     = 1,
        [Description("All Windows Mobile, Windows CE, Windows Mobile, Windows Mobile Smart Phone, HPC2K, HPCPRO, NET, PPC, SP")]
        AllWindowsMobile        = 2,
        [Description("Windows CE")]
        WindowsCE               = 3,
        [Description("Windows Mobile")]
        WindowsMobile           = 4,
        [Description("Windows Desktop")]
        WindowsDesktop          = 5,
        [Description("Windows Mobile Smart Phone")]
        WindowsMobileSmartPhone = 6,
        [Description("Android")]
        Android                 = 7,
        /// <summary>
        /// Obsolete with error set to true, so any code that names this member fails to compile.
        /// The value 8 stays reserved, and a stored 8 still converts to the enum.
        /// </summary>
        [System.Obsolete("ReM scanner management is not supported anymore. Preserved to avoid breaking changes.", true)]
        HoneywellScanner        = 8,
        [System.Obsolete("Printer is not supported anymore. Preserved to avoid breaking changes.", true)]
        Printer                 = 9,
        /// <summary>
        /// Linux and WindowsModern take 10 and 11 after the two obsolete members, so 8 and 9 are
        /// never reused.
        /// </summary>
        [Description("Linux")]
        Linux = 10,
        [Description("Windows Modern")]
        WindowsModern = 11
    }
}
