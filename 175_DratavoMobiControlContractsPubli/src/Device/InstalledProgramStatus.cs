/*
 * Lists installed program states; no member has an explicit value, so each one's number is its
 * position, starting at zero.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Defines the contract for installed program status values.
    /// </summary>
    public enum InstalledProgramStatus
    {
        /// <summary>
        /// Unknown is 0, the default for an unset field; adding a member anywhere but after
        /// Unprovisioned (22) shifts the number of every member below it.
        /// </summary>
        Unknown,
        Installed,
        Failed,
        Managed,
        NeedsRedemption,
        Redeeming,
        Prompting,
        Installing,
        ManagedButUninstalled,
        UserInstalledApp,
        UserRejected,
        PendingUninstallation,
        Uninstalled,
        Queued,
        PromptingForUpdate,
        UpdateRejected,
        QueuedForUpdate,
        PromptingForManagement,
        Updating,
        PromptingForLogin,
        Provisioning,
        Provisioned,
        Unprovisioned
    }
}
