namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Backed by a byte; new members must stay below 256.
    /// </summary>
    public enum IntegrationType : byte
    {
        ServiceNow = 1,
        Custom,
        Jira
    }

    public enum WorkbenchSyncStatus
    {
        Success = 1,
        Partial,
        Failed,
        NotSynced
    }

    /// <summary>
    /// FullSync is 0, so the default value of this enum is a full sync.
    /// </summary>
    public enum SyncMode
    {
        FullSync = 0,
        DeltaSync
    }

    /// <summary>
    /// Full is 0 and is the default; AddOnly must be chosen explicitly.
    /// </summary>
    public enum ReconcileMode : byte
    {
        Full = 0,
        AddOnly
    }

    /// <summary>
    /// This is the action to perform for the selected activity in the workbench
    /// </summary>
    public enum WorkbenchActionType
    {
        /// <summary>
        /// None is 0, so an unset action means no action.
        /// </summary>
        None = 0,
        DeviceTextChat = 1,
        DeviceRemoteControl,
        Preview,
        OpenMCDeviceDetails
    }

    public enum ReconcileStatus
    {
        Added = 0,
        Deleted,
        Failed,
    }
}
