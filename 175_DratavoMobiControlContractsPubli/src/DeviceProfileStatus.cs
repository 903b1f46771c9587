/*
 * Profile states numbered 0 to 9 in sequence, with Unknown as the zero default. Each member's
 * trailing comment names the DC_STATUS constant it corresponds to, so keep member and value
 * together when editing.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum DeviceProfileStatus
    {
        Unknown = 0 /*DC_STATUS_UNKNOWN*/,

        InstallPending = 1 /*DC_STATUS_INSTALL_PENDING*/,

        InstallFailed = 2 /*DC_STATUS_INSTALL_FAILED*/,

        Installed = 3 /*DC_STATUS_INSTALLED*/,

        InstalledPartially = 4 /*DC_STATUS_INSTALLED_PARTIALLY*/,

        RemovalPending = 5 /*DC_STATUS_REMOVAL_PENDING*/,

        RemovalFailed = 6 /*DC_STATUS_REMOVAL_FAILED*/,

        NotInstalled = 7 /*DC_STATUS_NOT_INSTALLED*/,

        AdministrativelyRemoved = 8 /*DC_STATUS_ADMINISTRATIVELY_REMOVED*/,

        InstallationDisabled = 9 /*DC_STATUS_INSTALL_DISABLED*/
    }
}
