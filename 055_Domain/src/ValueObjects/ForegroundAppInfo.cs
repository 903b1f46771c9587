namespace Domain.ValueObjects;

using System.Text.Json.Serialization;

/// <summary>
/// Foreground window snapshot; the JSON names fix the wire format, so renaming them breaks existing
/// payloads.
/// </summary>
public record ForegroundAppInfo
{
    private readonly string _title;  // On-screen Window Title
    private readonly int _processId;
    private readonly int _threadId;
    private readonly string _exePath;

    /// <summary>
    /// Starts Title empty; the required modifier still forces callers to set it in object
    /// initializers.
    /// </summary>
    public ForegroundAppInfo()
        => this._title = string.Empty;

    [JsonPropertyName("title")]
    public required string Title
    {
        get => this._title;
        init => this._title = value;
    }
    [JsonPropertyName("process_id")]
    public required int ProcessId
    {
        get => this._processId;
        init => this._processId = value;
    }
    [JsonPropertyName("thread_id")]
    public required int ThreadId
    {
        get => this._threadId;
        init => this._threadId = value;
    }
    [JsonPropertyName("exe_path")]
    public required string ExePath
    {
        get => this._exePath;
        init => this._exePath = value;
    }
}
