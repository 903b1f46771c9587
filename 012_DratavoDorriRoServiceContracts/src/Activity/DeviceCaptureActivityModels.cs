namespace Dratavo.DorriRo.Service.Contracts.Activity;

public enum DeviceCaptureActivityStatus
{
    Pending,
    InProgress,
    Complete,
    Failed,
}

/// <summary>
/// The file a device capture activity refers to, stored as JSON in its FileData.
/// </summary>
public class DeviceCaptureActivityFileModel
{
    public string FileId { get; set; }

    public string FileName { get; set; }

    public int FileSize { get; set; }
}

/// <summary>
/// Names of the activity types as the "activityType" of an activity gives them.
/// </summary>
public static class ActivityTypes
{
    public const string Attachment = "attachment";
}

public partial class DeviceCaptureActivityModel
{
    public string DeviceName { get; set; }

    public string DeviceFamily { get; set; }

    public int? McConnectionId { get; set; }

    public DeviceCaptureActivityStatus Status { get; set; }

    public string CaptureDescription { get; set; }

    public long FileSize { get; set; }
}

public partial class RemoteControlActivityModel
{
    public DateTime? TerminationDate { get; set; }

    public IEnumerable<ActivityModel> ChildActivities { get; set; }
}

public partial class AttachmentActivityModel
{
    public AttachmentActivityModel()
    {
    }

    /// <summary>
    /// An attachment activity that stands for the given device capture activity.
    /// </summary>
    public AttachmentActivityModel(DeviceCaptureActivityModel deviceCaptureActivity)
    {
        if (deviceCaptureActivity != null)
        {
            ActivityId = deviceCaptureActivity.ActivityId;
            ParentActivityId = deviceCaptureActivity.ParentActivityId;
            ReferenceId = deviceCaptureActivity.ReferenceId;
            ActivityTypeId = deviceCaptureActivity.ActivityTypeId;
            ActivityType = deviceCaptureActivity.ActivityType;
            Description = deviceCaptureActivity.Description;
            CreationUserPublicId = deviceCaptureActivity.CreationUserPublicId;
            CreationDate = deviceCaptureActivity.CreationDate;
            FileSize = deviceCaptureActivity.FileSize;
        }
    }
}
