/*
 * Install states of an application on a device. Each state has an explicit number from 0 to 27
 * with no gaps, so a stored or serialized integer keeps its meaning even if members are reordered.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public enum McDeviceInstalledApplicationStatus
    {
        /// <summary>
        /// Because Unknown is 0, a default or unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Installed = 1,
        Failed = 2,
        Managed = 3,
        NeedsRedemption = 4,
        Redeeming = 5,
        Prompting = 6,
        Installing = 7,
        ManagedButUninstalled = 8,
        UserInstalledApp = 9,
        UserRejected = 10,
        PendingUninstallation = 11,
        Uninstalled = 12,
        Queued = 13,
        PromptingForUpdate = 14,
        UpdateRejected = 15,
        QueuedForUpdate = 16,
        PromptingForManagement = 17,
        Updating = 18,
        PromptingForLogin = 19,
        Provisioning = 20,
        Provisioned = 21,
        Unprovisioned = 22,
        Staged = 23,
        ManagementRejected = 24,
        RetryingInstallation = 25,
        Uninstalling = 26,
        UninstallFailed = 27
    }
}
