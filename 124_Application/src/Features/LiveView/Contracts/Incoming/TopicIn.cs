/*
 * Describes one live view topic as exchanged in JSON with short property names, and converts it
 * into a TopicIdentifier. The typed TopicId is hidden from serialization and carried through a
 * private int property mapped to "tId". Optional string fields are omitted from output when null.
 */
using System.Text.Json.Serialization;
using Humanizer;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Primitives;

namespace Application.Features.LiveView.Contracts.Incoming;

public record TopicIn
{
    /// <summary>
    /// Stays -1 until a tId value is deserialized.
    /// </summary>
    [JsonIgnore] public TopicId TopicId { get; set; } = new TopicId(-1);

    /// <summary>
    /// JsonInclude lets System.Text.Json read and write this private property; each set replaces
    /// TopicId with a new wrapper.
    /// </summary>
    [JsonInclude]
    [JsonPropertyName("tId")]
    private int Id
    {
        get => TopicId.Value;
        set => TopicId = new TopicId(value);
    }

    [JsonPropertyName("dTyp")] public int DataType { get; set; }

    [JsonPropertyName("mId")] public int MessageId { get; set; }

    [JsonPropertyName("disp")] public int Display { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("typ")]
    public string? Source { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("key")]
    public string? Key { get; set; }

    [JsonPropertyName("pid")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ProgramId { get; set; }

    [JsonPropertyName("msg")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Message { get; set; }

    [JsonPropertyName("fr")] public int Frequency { get; set; }

    [JsonPropertyName("sc")] public float SignificantChange { get; set; }

    [JsonPropertyName("path")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Path { get; set; }

    [JsonPropertyName("loc")] public int[] Fence { get; set; } = [];

    [JsonPropertyName("eFlg")] public int ErrorFlag { get; set; }

    [JsonPropertyName("sig")] public string Sign { get; set; } = string.Empty;
}

public static class TopicInExtensions
{
    public static TopicIdentifier ToTopicIdentifier(this TopicIn topic)
    {
        // IDs below 2000 are treated as standard monitors by casting the number to
        // StandardMonitorKind, and the default -1 also lands here. Higher IDs are identified
        // instead by source, path, key, program id, sign and data type.
        if (topic.TopicId.Value < 2000)
            return new TopicIdentifier { Kind = (StandardMonitorKind)topic.TopicId.Value };

        return new TopicIdentifier
        {
            Source = topic.Source,
            Path = topic.Path,
            Key = topic.Key,
            ProgramId = topic.ProgramId,
            Sign = topic.Sign,
            DataType = (DataTypeKind)topic.DataType
        };
    }
}
