/*
 * Apple software update states. Download failures take 2 to 6 after Downloading at 1, and install
 * failures take 8 to 12 after Installing at 7.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AppleSoftwareUpdates
{
    public enum UpdateStatus
    {
        Idle = 0,
        Downloading = 1,
        DownloadFailed = 2,
        DownloadRequiresComputer = 3,
        DownloadInsufficientSpace = 4,
        DownloadInsufficientPower = 5,
        DownloadInsufficientNetwork = 6,
        Installing = 7,
        InstallInsufficientSpace = 8,
        InstallInsufficientPower = 9,
        InstallInsufficientNetwork = 10,
        InstallPhoneCallInProgress = 11,
        InstallFailed = 12
    }
}
