using System;

namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    /// Status of a license, and the lowest status an endpoint accepts.
    /// Statuses rank by value: New &lt; Expired &lt; Inactive &lt; GracePeriod &lt; Active &lt; Development.
    /// A status meets a requirement when it is at least the lowest flag the requirement names, so
    /// <c>Full | GracePeriod</c> accepts a license in its grace period or active. None asks for no
    /// license check. The members that name a licensed feature require an active license; no
    /// license ever reports Development.
    /// Members stay in ascending value order with the status name last among equal values, so
    /// a status is written by its own name.
    /// </summary>
    [Flags]
    public enum LicenseStatus
    {
        None = 0,
        Any = 1,
        AllLicenses = Any,
        New = Any,
        Expired = 2,
        NotExpired = 4,
        Inactive = NotExpired,
        GracePeriod = 8,
        Valid = 16,
        LicenseValid = Valid,
        Licensed = Valid,
        Full = Valid,
        AllModules = Valid,
        Persistence = Valid,
        SingleSite = Valid,
        XcsSite = Valid,
        Active = Valid,
        Development = 32
    }
}
