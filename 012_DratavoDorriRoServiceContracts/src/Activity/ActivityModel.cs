using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Service.Contracts.Activity;

/// <summary>
/// An activity of a ticket; its "activityType" decides which subclass a JSON body becomes.
/// </summary>
[JsonConverter(typeof(ActivityModelConverter))]
public class ActivityModel
{
    public int? ActivityId { get; set; }

    public int? ParentActivityId { get; set; }

    public Guid ReferenceId { get; set; }

    public int ActivityTypeId { get; set; }

    public string ActivityType { get; set; }

    public string Description { get; set; }

    public string ExternalUserId { get; set; }

    public Guid? CreationUserPublicId { get; set; }

    public DateTime CreationDate { get; set; }

    public DateTime? UpdateDate { get; set; }

    public int? GroupId { get; set; }

    public ActivitySyncStatus SyncStatus { get; set; }
}

public class NoteActivityModel : ActivityModel
{
    public string NoteText { get; set; }

    public bool IsPrivate { get; set; }

    public bool IsResolution { get; set; }
}

public partial class AttachmentActivityModel : ActivityModel
{
    public string FileId { get; set; }

    public string FileName { get; set; }

    public long FileSize { get; set; }
}

public class InboundEmailActivityModel : ActivityModel
{
    public string Subject { get; set; }

    public string Status { get; set; }

    public string Body { get; set; }

    public Guid SenderId { get; set; }

    public bool IsHtml { get; set; }

    public string FileData { get; set; }
}

public class OutboundEmailActivityModel : ActivityModel
{
    public string Status { get; set; }

    public string Body { get; set; }
}

public partial class DeviceCaptureActivityModel : ActivityModel
{
    public string DeviceId { get; set; }

    public DeviceCaptureActivityTypes CaptureTypes { get; set; }

    public string FileData { get; set; }
}

public partial class RemoteControlActivityModel : ActivityModel
{
    public string DeviceId { get; set; }
}

public class SnapshotActivityModel : ActivityModel
{
    public string DeviceId { get; set; }

    public string DeviceName { get; set; }

    public DateTime SnapshotDate { get; set; }

    public int McConnectionId { get; set; }

    public string McConnectionName { get; set; }

    public DeviceCaptureActivityTypes CaptureTypes { get; set; }

    /// <summary>
    /// The snapshot's sections as JSON.
    /// </summary>
    public string Details { get; set; }
}

public class WorkbenchSessionActivityModel : ActivityModel
{
}

/// <summary>
/// Reads an activity as the subclass its "activityType" names; writing is left to the default.
/// </summary>
internal sealed class ActivityModelConverter : JsonConverter
{
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => typeof(ActivityModel).IsAssignableFrom(objectType);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var json = JObject.Load(reader);
        var type = (json.GetValue("activityType", StringComparison.OrdinalIgnoreCase)?.ToString() ?? string.Empty).ToLowerInvariant();
        ActivityModel model = objectType != typeof(ActivityModel) ? (ActivityModel)Activator.CreateInstance(objectType) : type switch
        {
            "note" => new NoteActivityModel(),
            "attachment" or "oireport" or "oitable" => new AttachmentActivityModel(),
            "inboundemail" => new InboundEmailActivityModel(),
            "outboundemail" => new OutboundEmailActivityModel(),
            "devicecapture" => new DeviceCaptureActivityModel(),
            "remotecontrol" => new RemoteControlActivityModel(),
            "devicesnapshot" => new SnapshotActivityModel(),
            "workbenchsession" => new WorkbenchSessionActivityModel(),
            _ => new ActivityModel(),
        };
        serializer.Populate(json.CreateReader(), model);
        return model;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
}
