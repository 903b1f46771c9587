/*
 * Payload states with Unspecified as zero; install states run 1 to 8, 9 is skipped, and uninstall
 * states run 10 to 12.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum DevicePayloadStatus
    {
        Unspecified = 0,

        InstallPending = 1,

        Delivered = 2,

        Installed = 3,

        InstallFailed = 4,

        InstallFailing = 5,

        Diagnosing = 6,

        Disabled = 7,

        Ignored = 8,

        UninstallPending = 10,

        Uninstalled = 11,

        UninstallFailed = 12
    }
}
