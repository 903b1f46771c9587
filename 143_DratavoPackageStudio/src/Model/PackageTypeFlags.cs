using System;

namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    /// Flags indicating different types of package creation settings
    /// </summary>
    [Flags]
    public enum PackageTypeFlags
    {
        /// <summary>
        /// Compressed and Encoded are separate bits, so a package can carry both at once.
        /// </summary>
        None        = 0,
        Compressed  = 1 << 0,
        Encoded     = 1 << 1,
        KIOSK       = 1 << 2,
        SCRIPT      = 1 << 3,
        UNINSTALL_SCRIPT = 1 << 4
    }
}
