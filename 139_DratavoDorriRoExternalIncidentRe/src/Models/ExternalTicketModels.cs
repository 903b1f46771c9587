/*
 * Values for synced item kinds, overall sync outcome, failure causes and a ticket's remote sync
 * state; every enum here starts at one, so a default zero value matches no named member.
 */
namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models
{
    public enum SyncedItemTypeWeb
    {
        Device = 1,

        DeviceMapping = 2,

        Activity = 3,

        Attachment = 4
    }

    public enum WorkbenchSyncStatusWeb
    {
        Success = 1,

        Partial = 2,

        Failed = 3,
    }

    /// <summary>
    /// Some names repeat SyncedItemTypeWeb names with other numbers; for example, Activity is 4
    /// here but 3 there.
    /// </summary>
    public enum SyncFailReasonWeb
    {
        WatermarkOutdated = 1,

        DevicePush = 2,

        DeviceMapping = 3,

        Activity = 4,

        Attachment = 5,

        DeviceSyncPermissionMissing = 6
    }

    /// <summary>
    /// Error is 1 here while Failed is 3 in WorkbenchSyncStatusWeb, so the numbers are not
    /// interchangeable.
    /// </summary>
    public enum ExternalSyncStatusWeb
    {
        Error = 1,

        RemoteExistsAndUpToDate = 2,

        RemoteExistsButOutOfDate = 3,

        RemoteIsMissing = 4,

        NotSynced = 5
    }
}
