/*
 * Declares enums for integration type, sync status, sync mode, reconcile and workbench actions.
 * IntegrationType and WorkbenchSyncStatus start at 1 and the rest at 0. Several enums add alias
 * members that share the value of an earlier member.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// The byte base keeps each value within 0 to 255. Counting up from ServiceNow at 1 makes
    /// ExternalIncidents 8.
    /// </summary>
    public enum IntegrationType : byte
    {
        ServiceNow = 1,
        Custom,
        Jira,
        Http,
        HelixGridWeb,
        Standalone,
        ServiceNowCustomApi,
        ExternalIncidents
    }

    public enum WorkbenchSyncStatus
    {
        Success = 1,
        Partial,
        Failed,
        NotSynced,
        InSync,
        Outdated
    }

    public enum SyncMode
    {
        FullSync = 0,
        DeltaSync,
        Normal,
        Incremental,
        All
    }

    public enum ReconcileMode : byte
    {
        Full = 0,
        AddOnly,
        ReplaceOrAdd,
        External,
        FULL = Full,
        ADD_ONLY = AddOnly
    }

    /// <summary>
    /// This is the action to perform for the selected activity in the workbench
    /// </summary>
    public enum WorkbenchActionType
    {
        None = 0,
        DeviceTextChat = 1,
        DeviceRemoteControl,
        Preview,
        OpenMCDeviceDetails,
        Unknown,
        /// <summary>
        /// This alias equals None (0), so it is also the enum's default value.
        /// </summary>
        OPEN_DRATAVO_DORRIRO_SESSION = None,
        CHAT = DeviceTextChat,
        REMOTE_CONTROL_DEVICE = DeviceRemoteControl,
        PREVIEW = Preview,
        /// <summary>
        /// PREVIEW and PreviewActivity both equal Preview (3), so a switch cannot list them as
        /// separate cases.
        /// </summary>
        PreviewActivity = Preview,
        OPEN_DEVICE_DETAILS = OpenMCDeviceDetails,
        ViewDeviceController = OpenMCDeviceDetails
    }

    public enum ReconcileStatus
    {
        Added = 0,
        Deleted,
        Failed,
        ADDED = Added,
        DELETED = Deleted,
        FAILED = Failed,
    }
}
