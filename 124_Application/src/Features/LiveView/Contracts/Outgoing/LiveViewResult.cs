/*
 * Holds one live-view sample, a string, int, long or float, or an error, stamped with its creation
 * time. Each constructor records the kind in _index, which Value switches on; JSON gets the time
 * as "t", the value as "v" and the error code as "err".
 */
using System;
using System.Text.Json.Serialization;
using Application.Features.LiveView.Errors;
using OneOf;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LiveViewResult
{
    private string _string = "";
    [JsonIgnore]private int _index;
    private readonly int _integer;
    private readonly long _long;
    private readonly float _float;

    [JsonIgnore]
    public DateTimeOffset CollectedAt => _collectedAt;
    /// <summary>
    /// Seconds from now to CollectedAt, so a sample taken 5 seconds ago gives -5.
    /// </summary>
    private int At => (int)(CollectedAt - DateTimeOffset.Now).TotalSeconds;

    private readonly DateTimeOffset _collectedAt;
    private LiveViewResult()
    {
        var now = DateTimeOffset.Now;
        // Rebuilt from its parts to drop sub-second precision: 12:00:07.900 becomes 12:00:07.
        _collectedAt = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Offset);
    }
    
    public LiveViewResult(string value) : this()
    {
        _index = 0;
        StrValue = value;
    }
    public LiveViewResult(int value) : this()
    {
        _index = 1;
        _integer = value;
    }
    public LiveViewResult(long value) : this()
    {
        _index = 2;
        _long = value;
    }
    public LiveViewResult(float value) : this()
    {
        _index = 3;
        _float = value;
    }
    
    public LiveViewResult(LiveViewError error, int offset = 0) : this()
    {
        _index = 1;
        Error = error;
        // Moves the timestamp by offset seconds; an offset of 10 makes the serialized time about
        // 10.
        _collectedAt = CollectedAt + TimeSpan.FromSeconds(offset);
    }

    /// <summary>
    /// Returns a copy without the error, holding the string "null".
    /// </summary>
    public LiveViewResult ClearError() =>
        this with { _index = 0, Error = null, StrValue = "null" };

    
    [JsonPropertyName("t")]
    [JsonInclude]
    private int Time => At;

    /// <summary>
    /// While Error is set this yields default; otherwise _index 0 to 3 picks the string, int, long
    /// or float field.
    /// </summary>
    [JsonPropertyName("v")]
    [JsonConverter(typeof(Converters.OneOfPrimitiveConverter))]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public OneOf<string, int, long, float> Value => Error is not null ? default: _index switch
    {
        0 => _string,
        1 => IntValue,
        2 => LongValue,
        3 => FloatValue,
        _ => throw new ArgumentException($"Unsupported value type {_index}")
    };
    [JsonInclude]
    [JsonPropertyName("err")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    private int? Err => Error?.Code;
    [JsonIgnore]private string StrValue { get => _string; set => _string = value;}
    
    [JsonIgnore]private int IntValue => _integer;
    [JsonIgnore]private long LongValue => _long;
    [JsonIgnore]private float FloatValue => _float;
    
    [JsonIgnore]
    public LiveViewError? Error { get; set; }
}
