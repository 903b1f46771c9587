/*
 * Declares the enums for sync outcome, failure reason and item kind. Each enum numbers its members
 * from 1, so a default value of 0 matches no named member.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model
{
    public enum ExternalSyncStatus
    {
        Error = 1,
        RemoteExistsAndUpToDate,
        RemoteExistsButOutOfDate,
        RemoteIsMissing,
        NotSynced,
        /// <summary>
        /// These alias members reuse earlier values and compare equal. For example, InSync and
        /// RemoteExistsAndUpToDate are both 2.
        /// </summary>
        InSync = RemoteExistsAndUpToDate,
        OutOfSync = RemoteExistsButOutOfDate,
        NotFound = RemoteIsMissing,
        Skipped = NotSynced
    }

    public enum SyncFailReason
    {
        WatermarkOutdated = 1,
        DevicePush,
        DeviceMapping,
        Activity,
        Attachment,
        DeviceSyncPermissionMissing,
        MappingFail,
        SomeItemFail,
        NoneOk,
        SomeAttachmentsFail,
        Conflict,
        ActivitiesFailed,
        AttachmentsFailed
    }

    /// <summary>
    /// Type of items being synced
    /// </summary>
    public enum SyncedItemType
    {
        Device = 1,
        DeviceMapping,
        Activity,
        Attachment,
        Mapping = DeviceMapping
    }
}
