/*
 * Models one ticket activity entry together with a hand-written Newtonsoft converter that handles
 * all reading and writing of the type. ReadJson loads the whole object, fills each scalar with a
 * default when its field is missing, then picks the concrete Details class from ActivityTypeId.
 * WriteJson mirrors the same field names, writing dates in round-trip "o" form. Details carry no
 * type marker, so ActivityTypeId must match the details class for a write followed by a read to
 * restore them.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Service.Ticket.Model;

/// <summary>
/// Every Newtonsoft serialization of this type goes through ActivityEntityConverter, so the
/// DataMember and JsonProperty names below are not what drives it.
/// </summary>
[JsonConverter(typeof(ActivityEntityConverter))]
public class ActivityEntity
{
    // Properties
    [DataMember(Name = "activityId")]
    public int ActivityId { get; set; }

    [DataMember(Name = "parentActivityId")]
    public int ParentActivityId { get; set; }

    [DataMember(Name = "referenceId")] public Guid ReferenceId { get; set; }

    [DataMember(Name = "activityTypeId")]
    public int ActivityTypeId { get; set; }

    /// <summary>
    /// Backing field for ActivityType, which holds the value only in lowercase form.
    /// </summary>
    private string _activityType = null!;

    [Required]
    [DataMember(Name = "activityType")]
    [StringLength(20)]
    public string ActivityType
    {
        get => _activityType;
        // Lowercases with the invariant culture, so "Note" is stored as "note"; a null value is
        // stored as null.
        set => _activityType = value?.ToLower(CultureInfo.InvariantCulture);
    }

    [DataMember(Name = "description")]
    [StringLength(2048)]
    public string Description { get; set; } = null!;


    /// <summary>
    /// The converter chooses the concrete class from ActivityTypeId; types it does not map leave
    /// this null.
    /// </summary>
    [DataMember(Name = "details")]
    [JsonProperty("details")]
    public IActivityEntityDetails? Details { get; set; }

    [DataMember(Name = "externalUserId")]
    public string ExternalUserId { get; set; }

    [DataMember(Name = "creationDate")]
    public DateTime CreationDate { get; set; }

    [DataMember(Name = "creationUserId")]
    public Guid? CreationUserPublicId { get; set; }

    [DataMember(Name = "createdBy")]
    public string CreatedBy { get; set; }

    [DataMember(Name = "updateDate")]
    public DateTime? UpdateDate { get; set; }

    [DataMember(Name = "updatedBy")]
    public string UpdatedBy { get; set; }

    [DataMember(Name = "syncStatus")]
    public SyncStatus SyncStatus { get; set; }
}

internal class ActivityEntityConverter : JsonConverter<ActivityEntity>
{
    public override ActivityEntity ReadJson(
        JsonReader reader,
        Type objectType,
        ActivityEntity? existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // A JSON null yields a null entity despite the non-nullable return type.
        if (reader.TokenType == JsonToken.Null)
        {
            return null!;
        }

        // Loading the whole object lets the fields below be looked up by name in any order.
        var jObject = JObject.Load(reader);

        // Missing ints become 0, ReferenceId becomes Guid.Empty, CreationUserPublicId becomes null
        // and strings become empty. CreationDate uses DateTime.Parse, so unparseable text throws,
        // and a missing value falls back to DateTime.MinValue. UpdateDate uses TryParse instead,
        // so bad or missing text gives null. Both are treated as UTC when no offset is given.
        var activityEntity = new ActivityEntity
        {
            ActivityId = jObject["activityId"]?.Value<int>() ?? 0,
            ParentActivityId = jObject["parentActivityId"]?.Value<int>() ?? 0,
            ReferenceId = Guid.TryParse(jObject["referenceId"]?.ToString(), out var referenceId)
                ? referenceId
                : Guid.Empty,
            ActivityTypeId = jObject["activityTypeId"]?.Value<int>() ?? 0,
            ActivityType = jObject["activityType"]?.ToString()?.ToLower() ?? string.Empty,
            Description = jObject["description"]?.ToString() ?? string.Empty,
            ExternalUserId = jObject["externalUserId"]?.ToString() ?? string.Empty,
            CreationDate =
                DateTime.Parse((DateText(jObject["creationDate"]) ?? DateTime.MinValue.ToString()),
                    null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            CreationUserPublicId = Guid.TryParse(jObject["creationUserId"]?.ToString(), out var creationUserId)
                ? creationUserId
                : null,
            CreatedBy = jObject["createdBy"]?.ToString() ?? string.Empty,
            UpdateDate = DateTime.TryParse(DateText(jObject["updateDate"]), null,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var updateDate)
                ? updateDate
                : null,
            UpdatedBy = jObject["updatedBy"]?.ToString() ?? string.Empty,
            SyncStatus = (SyncStatus)(jObject["syncStatus"]?.Value<int>() ?? 0)
        };

        // Only a missing "details" key takes this early return.
        var detailsToken = jObject["details"];
        if (detailsToken == null)
        {
            activityEntity.Details = null;
            return activityEntity;
        }

        // Ids 2, 11 and 12 share FileActivityDetails, and ids 6, 8 and 9 share
        // DeviceCaptureActivityDetails. For example, ActivityTypeId 8 parses the token as a device
        // capture. Ids 5, 10 and any other value fall to null, so their details are dropped on
        // read.
        activityEntity.Details = activityEntity.ActivityTypeId switch
        {
            1 => DeserializeDetails<NoteActivityDetails>(detailsToken),
            2 => DeserializeDetails<FileActivityDetails>(detailsToken),
            3 => DeserializeDetails<InboundEmailActivityDetails>(detailsToken),
            4 => DeserializeDetails<OutboundEmailActivityDetails>(detailsToken),
            6 => DeserializeDetails<DeviceCaptureActivityDetails>(detailsToken),
            7 => DeserializeDetails<DeviceSnapshotActivityDetails>(detailsToken),
            8 => DeserializeDetails<DeviceCaptureActivityDetails>(detailsToken),
            9 => DeserializeDetails<DeviceCaptureActivityDetails>(detailsToken),

            11 => DeserializeDetails<FileActivityDetails>(detailsToken),
            12 => DeserializeDetails<FileActivityDetails>(detailsToken),
            _ => null
        };

        return activityEntity;
    }

    public override void WriteJson(
        JsonWriter writer,
        ActivityEntity? entity,
        JsonSerializer serializer)
    {
        if (entity == null)
        {
            writer.WriteNull();
            return;
        }

        // ReferenceId is written as text so that ReadJson's Guid.TryParse recovers it; a null
        // CreationUserPublicId or UpdateDate is written as JSON null.
        var jObject = new JObject
        {
            ["activityId"] = entity.ActivityId,
            ["parentActivityId"] = entity.ParentActivityId,
            ["referenceId"] = entity.ReferenceId.ToString(),
            ["activityTypeId"] = entity.ActivityTypeId,
            ["activityType"] = entity.ActivityType,
            ["description"] = entity.Description,
            ["externalUserId"] = entity.ExternalUserId,
            ["creationDate"] = entity.CreationDate.ToString("o"),
            ["creationUserId"] = entity.CreationUserPublicId?.ToString(),
            ["createdBy"] = entity.CreatedBy,
            ["updateDate"] = entity.UpdateDate?.ToString("o"),
            ["updatedBy"] = entity.UpdatedBy,
            ["syncStatus"] = (int)entity.SyncStatus
        };

        if (entity.Details != null)
        {
            // Using the caller's serializer applies its settings to the details object, but no
            // type name is written, so reading depends on ActivityTypeId.
            var detailsJObject = JObject.FromObject(entity.Details, serializer);
            jObject["details"] = detailsJObject;
        }
        else
        {
            // Writes the key explicitly as null, so the output always contains "details".
            jObject["details"] = null;
        }

        jObject.WriteTo(writer);
    }

    /// <summary>
    /// If the reader has already parsed a date token into a DateTime or DateTimeOffset, it is
    /// rendered in invariant "o" form so the parsing above sees an unambiguous string; any other
    /// token falls back to its plain text.
    /// </summary>
    private static string? DateText(JToken? token) =>
        token is JValue { Type: JTokenType.Date, Value: IFormattable value }
            ? value.ToString("o", CultureInfo.InvariantCulture)
            : token?.ToString();

    /// <summary>
    /// Turns the token back into text and parses it with JsonConvert's default settings, not with
    /// the serializer passed to ReadJson.
    /// </summary>
    private static IActivityEntityDetails DeserializeDetails<T>(JToken token) where T : IActivityEntityDetails
    {
        return (IActivityEntityDetails)JsonConvert.DeserializeObject<T>(token.ToString())!;
    }
}
