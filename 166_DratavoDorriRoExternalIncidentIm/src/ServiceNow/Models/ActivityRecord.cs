/*
 * Maps an activity entry's snake_case JSON fields onto string properties through Newtonsoft
 * attributes, adding to the correlation data held by ServiceNowCorrelatableRecord. Every value,
 * including the time, file size and active flag, is kept as raw text with no parsing or checking.
 * ToString and PrintMembers replace the record's built-in printing so that base members come
 * first, followed by this type's fields in a fixed order.
 */
using System.Text;

using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

internal record ActivityRecord : ServiceNowCorrelatableRecord
{
    [JsonProperty("description")]
    public string Description { get; init; }

    [JsonProperty("incident_reference")]
    public string IncidentSysId { get; init; }

    [JsonProperty("user_reference")]
    public string ExternalUserId { get; init; }

    [JsonProperty("activity")]
    public string Name { get; init; }

    [JsonProperty("active")]
    public string Active { get; init; }

    /// <summary>
    /// Held as text rather than a DateTime, so whatever format arrives is kept unchanged and any
    /// parsing is left to callers.
    /// </summary>
    [JsonProperty("activity_time")]
    public string CreationDate { get; init; }

    [JsonProperty("device_name")]
    public string DeviceName { get; init; }

    [JsonProperty("file_name")]
    public string FileName { get; init; }

    [JsonProperty("file_size")]
    public string FileSize { get; init; }

    [JsonProperty("session_reference")]
    public string SessionReference { get; init; }

    /// <summary>
    /// Produces "ActivityRecord { ... }". Because PrintMembers always returns true, a space is
    /// always added before the closing brace.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append($"{nameof(ActivityRecord)}");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// The ", " separator is added only when the base reports that it wrote members, so the output
    /// never begins with a stray comma. A null value appends nothing, which leaves text such as
    /// "FileName = ," in the result.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append($"{nameof(Description)} = ");
        builder.Append(Description);
        builder.Append($", {nameof(IncidentSysId)} = ");
        builder.Append(IncidentSysId);
        builder.Append($", {nameof(ExternalUserId)} = ");
        builder.Append(ExternalUserId);
        builder.Append($", {nameof(Name)} = ");
        builder.Append(Name);
        builder.Append($", {nameof(Active)} = ");
        builder.Append(Active);
        builder.Append($", {nameof(CreationDate)} = ");
        builder.Append(CreationDate);
        builder.Append($", {nameof(DeviceName)} = ");
        builder.Append(DeviceName);
        builder.Append($", {nameof(FileName)} = ");
        builder.Append(FileName);
        builder.Append($", {nameof(FileSize)} = ");
        builder.Append(FileSize);
        builder.Append($", {nameof(SessionReference)} = ");
        builder.Append(SessionReference);

        return true;
    }
}
