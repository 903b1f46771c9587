/*
 * Defines the JSON sub-messages exchanged inside camera mux messages. The abstract base is
 * polymorphic: its typ property names the concrete class using the constant strings listed first.
 * ToJson writes that property, and FromJson uses it to build the right subclass. The base also
 * carries the optional status and mode fields shared by every sub-message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

public static class CameraMuxSubMessageType
{
    public const string InitStream = "InitStream";
    public const string ChangeStream = "ChangeStream";
    public const string PlayStream = "PlayStream";
    public const string StopStream = "StopStream";
    public const string TestStream = "TestStream";
    public const string DiscoverDevices = "DiscoverDevices";
    public const string GetXvaList = "GetXvaList";
    public const string MoveCamera = "MoveCamera";
}

[JsonPolymorphic(TypeDiscriminatorPropertyName = "typ")]
[JsonDerivedType(typeof(InitStreamMuxSubMessage), CameraMuxSubMessageType.InitStream)]
[JsonDerivedType(typeof(ChangeStreamMuxSubMessage), CameraMuxSubMessageType.ChangeStream)]
[JsonDerivedType(typeof(PlayStreamMuxSubMessage), CameraMuxSubMessageType.PlayStream)]
[JsonDerivedType(typeof(StopStreamMuxSubMessage), CameraMuxSubMessageType.StopStream)]
[JsonDerivedType(typeof(TestStreamMuxSubMessage), CameraMuxSubMessageType.TestStream)]
[JsonDerivedType(typeof(DiscoverDevicesMuxSubMessage), CameraMuxSubMessageType.DiscoverDevices)]
[JsonDerivedType(typeof(GetXvaListMuxSubMessage), CameraMuxSubMessageType.GetXvaList)]
[JsonDerivedType(typeof(MoveCameraMuxSubMessage), CameraMuxSubMessageType.MoveCamera)]
public abstract class CameraMuxSubMessage
{
    /// <summary>
    /// Never written to or read from JSON, so it stays unset on any message built by FromJson until
    /// code assigns it.
    /// </summary>
    [JsonIgnore]
    public IConnection Connection { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("mode")]
    public string? Mode { get; set; }
        
    /// <summary>
    /// Names default to camel case unless JsonPropertyName overrides them. Default values are left
    /// out: null, 0 and false are not written, so a reader must treat a missing field as its
    /// default.
    /// </summary>
    [JsonIgnore]
    private static JsonSerializerOptions SerializerOptions { get; } = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
        IncludeFields = true
    };

    [JsonConstructor]
    protected CameraMuxSubMessage()
    {
    }
    public static CameraMuxSubMessage FromJson(string json) => JsonSerializer.Deserialize<CameraMuxSubMessage>(json, SerializerOptions);

    /// <summary>
    /// Example: a StopStreamMuxSubMessage with StreamId 3 and no status serializes to
    /// {"typ":"StopStream","stId":3}.
    /// </summary>
    public static string ToJson(CameraMuxSubMessage muxSubMessage) => JsonSerializer.Serialize(muxSubMessage, SerializerOptions);
}

/// <summary>
/// Carries new stream parameters for the stream identified by stId.
/// </summary>
public class ChangeStreamMuxSubMessage : CameraMuxSubMessage
{
    [JsonPropertyName("stId")]
    public int StreamId { get; set; }

    [JsonPropertyName("params")]
    public Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming.StreamParameters StreamParameters { get; set; }
}
