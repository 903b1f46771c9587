namespace Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications
{
    /// <summary>
    /// The statuses which are used by devices to indicated the status of an installed application resource.
    /// </summary>
    public enum InstalledApplicationStatus
    {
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
        Unprovisioned,
    }
}
